using System.Globalization;
using System.Resources;

namespace SE2DNestingInstaller
{
    /// <summary>
    /// The form's texts, from the string table L10NStrings.resx. Another language is a satellite
    /// resource of the same name for its culture.
    /// </summary>
    public static class L10NStrings
    {
        static readonly ResourceManager resourceManager = new ResourceManager("SE2DNestingInstaller.L10NStrings", typeof(L10NStrings).Assembly);

        public static string GetStringForResourceID(string strResourceID)
        {
            return resourceManager.GetString(strResourceID, new CultureInfo(SE2DNestingConstants.SE_LANGUAGE_CURRENT_CULTURE));
        }
    }
}
