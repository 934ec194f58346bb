/*
 * Describes a license key resource: activation key, license and feature types, validity window,
 * player and screen type, order and voucher details, and a byte signature. The empty and id-only
 * constructors leave everything else at defaults. The long constructor fills most fields but
 * leaves PurchaseDate, RenewalDate, Customer, Screen, CountryCode and BusinessCode unset.
 */
using System;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class LicenseKey : Resource
    {
        public string ActivationKey { get; set; }
        public string LicenseType { get; set; }
        public string SiteFeatureLicenseType { get; set; }
        public bool IsValid { get; set; }
        public string Comment { get; set; }
        public int ItemCount { get; set; }
        public DateTimeOffset PurchaseDate { get; set; }
        public DateTimeOffset ValidFrom { get; set; }
        public DateTimeOffset ValidTo { get; set; }
        public string PlayerType { get; set; }
        public string ScreenType { get; set; }
        public bool IsActive { get; set; }
        public string Customer { get; set; }
        public Screen Screen { get; set; }
        public string VoucherCode { get; set; }
        public string ProductType { get; set; }
        public string OrderComment { get; set; }
        public DateTimeOffset? OrderDate { get; set; }
        public byte[] Signature { get; set; }
        public DateTimeOffset RenewalDate { get; set; }
        public string CountryCode { get; set; }
        public string BusinessCode { get; set; }

        public LicenseKey()
        { }

        public LicenseKey(int id)
        {
            Id = id;
        }

        /// <summary>
        /// orderDate is optional and defaults to null, so callers can leave it out. The unset dates
        /// PurchaseDate and RenewalDate keep DateTimeOffset.MinValue.
        /// </summary>
        public LicenseKey(int id, string activationKey, string licenseType, string siteFeatureLicenseType,
            bool isValid, string comment, int itemCount, string description, DateTime validFrom, DateTime validTo, string playerType, string screenType, bool isActive, string voucherCode, string productType, string orderComment, byte[] signature, DateTimeOffset? orderDate = null)
        {
            Id = id;
            ActivationKey = activationKey;
            LicenseType = licenseType;
            SiteFeatureLicenseType = siteFeatureLicenseType;
            IsValid = isValid;
            Comment = comment;
            ItemCount = itemCount;
            Description = description;
            // validFrom and validTo arrive as DateTime and convert implicitly to DateTimeOffset
            // using their Kind: a Utc value gets offset +00:00, while a Local or Unspecified value
            // gets the machine's local offset.
            ValidFrom = validFrom;
            ValidTo = validTo;
            PlayerType = playerType;
            ScreenType = screenType;
            IsActive = isActive;
            // The signature array is stored by reference, so later changes to the caller's array
            // show through this property.
            Signature = signature;
            VoucherCode = voucherCode;
            ProductType = productType;
            OrderComment = orderComment;
            OrderDate = orderDate;
        }
    }
}
