/*
 * Site feature licenses; values are implicit from NA at 0, so inserting members renumbers later
 * ones.
 */
namespace Valvavel.Shared.Enums
{
    public enum SiteFeatureLicenseTypes
    {
        NA,
        SHARE,
        INTERBOOKGO,
        YESPLAN,
        LAGETMITT,
        ICAL,
        M365CALENDAR,
        M365SHAREPOINT,
        M365AZUREDEVOPS,
        M365POWERBI,
        AGENTBOX,
        BETA_TESTER,
        VITEC,
        PEPPI,
        DINHYRESVARD
    }
}
