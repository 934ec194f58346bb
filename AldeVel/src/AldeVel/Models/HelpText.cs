/*
 * Keeps one help text entry: a key and its text in a language, whether it shows by default, an
 * owner site identifier and a modified flag; the int constructor sets only Id.
 */
using System.ComponentModel.DataAnnotations;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class HelpText : Entity
    {
        public string Key { get; set; }
        public string Text { get; set; }
        
		public string Language { get; set; }
        public bool IsDefaultVisible { get; set; }
        public string OwnerSiteIdentifier { get; set; }
        public bool IsModified { get; set; }

        #region public functions
        public HelpText()
        {}

        public HelpText(int id)
        {
            Id = id;
        }
        #endregion
    }
}
