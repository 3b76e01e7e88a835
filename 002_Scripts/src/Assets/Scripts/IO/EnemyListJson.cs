using System.Collections.Generic;

namespace MINELIX.Tragic.IO 
{
    /// <summary>
    /// Wrapper to deserialize our config files to
    /// </summary>
    public class EnemyListJson
    {
        // Just define what a list should look like
        public List<EnemyJson> Enemies;
    }
}
