/*
 * Holds the project and file details attached to outgoing mails and formats them as a subject line
 * and a multi-line body.
 */
namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// Project and file data added to the mails sent to the vendor's services.
    /// </summary>
    public class EmailExtraDataModel
    {
        public string FileTitle { get; set; } = "";
        public string ProjectName { get; set; } = "";
        public string ProjectNumber { get; set; } = "";
        public string ProjectAddress { get; set; } = "";
        public string ClientName { get; set; } = "";
        public string RevitFileGuid { get; set; } = "";
        public string UserName { get; set; } = "";
        public string AddInVersion { get; set; } = "";

        /// <summary>
        /// With ProjectName "A" and FileTitle "f" the subject is "A (f)"; an empty or null project
        /// name leaves just the file title.
        /// </summary>
        public string Subject => string.IsNullOrEmpty(ProjectName) ? FileTitle : ProjectName + " (" + FileTitle + ")";

        /// <summary>
        /// One "label : value" line per field, separated by "\n" with no trailing newline; the
        /// project line joins name and number with a space.
        /// </summary>
        public string Details =>
            "Fichier : " + FileTitle + "\n" +
            "Projet : " + ProjectName + " " + ProjectNumber + "\n" +
            "Adresse : " + ProjectAddress + "\n" +
            "Client : " + ClientName + "\n" +
            "Identifiant : " + RevitFileGuid + "\n" +
            "Utilisateur : " + UserName + "\n" +
            "Version : " + AddInVersion;
    }
}
