/*
 * Describes a template datasource with its type, license data, logo, settings and templates. It
 * also records the outcome of the last request made to it.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class TemplateDatasource : GroupResource
    {
        public string DatasourceType { get; set; }
        public string LicenseType { get; set; }
        public string LicenseStatus { get; set; }
        public Media LogoImage { get; set; }
        public BaseSettings Settings { get; set; }
        public List<Media> Templates { get; set; }

        /// <summary>
        /// The nullable last-request fields keep a "no request recorded" state apart from real
        /// values such as status code 0.
        /// </summary>
        public DateTime? LastRequestDate { get; set; }
        public int? LastRequestStatusCode { get; set; }
        public int? LastRequestSize { get; set; }
        public string LastRequestError { get; set; }

        public TemplateDatasource()
        {

        }
        /// <summary>
        /// The id constructor sets only Id, and Templates stays null in both constructors.
        /// </summary>
        public TemplateDatasource(int id)
        {
            this.Id = id;
        }
    }
}
