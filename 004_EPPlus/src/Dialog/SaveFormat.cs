/*
 * Declares a two-member enum, PhotoInclude or PhotoPath, for a save format.
 */
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;

namespace EPPlus.Dialog
{
    public enum SaveFormat
    {
        PhotoInclude,
        PhotoPath
    }
}
