/*
 * Declares the per-ID tooltip lookups: a title, a message, and an optional Unity sprite icon gated
 * by HasTooltipIcon.
 */
using UnityEngine;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.Controller
{
    public interface ITooltipGenerator
    {
        string GenerateTooltipTitle(string tooltipID);
        string GenerateTooltipMessage(string tooltipID);
        bool HasTooltipIcon(string tooltipID);
        Sprite GetTooltipIcon(string tooltipID);
    }
}
