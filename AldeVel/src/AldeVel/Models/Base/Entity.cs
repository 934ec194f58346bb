/*
 * Abstract base that gives every derived entity an integer primary key.
 */
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Base
{
    public abstract class Entity
    {
        [Key]
        public int Id { get; set; }
    }
}
