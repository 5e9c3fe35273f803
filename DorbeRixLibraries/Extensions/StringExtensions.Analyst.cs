using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Models;

namespace DorbeRixLibraries.Extensions
{
    public static partial class StringExtensions
    {
        /// <summary>Opens the address in the default browser.</summary>
        public static void OpenAsUrlInBrowser(this string url) =>
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        /// <summary>Opens the spreadsheet with this id in the browser (the base address is a setting).</summary>
        public static void OpenAsSpreadSheetInBrowser(this string sheetId)
        {
            if (string.IsNullOrEmpty(sheetId)) return;
            try
            {
                (TorbeLorServerConnector.SpreadSheetBaseUrl + Uri.EscapeDataString(sheetId)).OpenAsUrlInBrowser();
            }
            catch (Exception e)
            {
                TaskDialog.Show("TorbeLor", "Impossible d'ouvrir la feuille de calcul dans le navigateur : " + e.Message);
            }
        }

        /// <summary>Removes control, format, private-use, surrogate and unassigned characters; JSON punctuation stays.</summary>
        public static string RemoveSpecialCharacters(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return new string(text.Where(c =>
            {
                var category = char.GetUnicodeCategory(c);
                return category != UnicodeCategory.Control && category != UnicodeCategory.Format &&
                       category != UnicodeCategory.PrivateUse && category != UnicodeCategory.Surrogate &&
                       category != UnicodeCategory.OtherNotAssigned;
            }).ToArray());
        }
    }
}
