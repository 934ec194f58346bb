/*
 * Maps a string key to a name; the data annotations Key attribute makes the string Key, not an
 * int, the primary key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AldeVel.Models
{
    public class Language
    {
        [Key]
        public string Key { get; set; }
        public string Name { get; set; }

        #region public functions
        public Language()
        {}

        public Language(string key, string name)
        {
            Key = key;
            Name = name;
        }
        #endregion
    }
}
