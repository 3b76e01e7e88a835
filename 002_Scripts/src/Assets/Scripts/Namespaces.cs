// Namespaces that the scripts import with `using` but that hold no type of their own.

namespace MINELIX.Tragic.Extensions.Linq { }

namespace MINELIX.Tragic.GameSystems.Combat { }

namespace MINELIX.Tragic.Model.CardBattle { }

namespace MINELIX.Tragic.Model.SceneObject { }

namespace MINELIX.Tragic.Serialization { }

namespace MINELIX.Tragic.View { }
