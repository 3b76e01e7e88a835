/*
 * Lists whether enemy actions are picked at random or in sequence.
 */
using System;

namespace MINELIX.Tragic.Model
{
    public enum EnemyActionOrder
    {
        Random,
        Sequential,
    }
}
