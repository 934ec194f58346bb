/*
 * Holds an email template resource: subject, language, email type, raw template data and an active
 * flag. The int constructor sets only Id, leaving the rest at defaults.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class EmailTemplate : Resource
    {
        #region public properties

        public bool IsActive { get; set; }
        public string Subject { get; set; }
        public string Language { get; set; }
        public EmailTypes Type { get; set; }
        public string TemplateData { get; set; }
        #endregion

        #region public functions
        public EmailTemplate()
        {}

        public EmailTemplate(int id)
        {
            Id = id;
        }
        #endregion
    }
}
