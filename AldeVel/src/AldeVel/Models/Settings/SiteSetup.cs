/*
 * Holds site setup data keyed by Id: a username and password, a company name, a portal login, a
 * switch to skip the portal, and a version number.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Settings
{
    public class SiteSetup
    {
        public SiteSetup() { }

        [Key]
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CompanyName { get; set; }
        public string PortalUser { get; set; }
        public string PortalPassword { get; set; }
        public bool SkipPortal { get; set; }
        public int Version { get; set; }
    }
}
