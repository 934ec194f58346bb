/*
 * Template data source kinds; values are implicit, RSS at 0 through PowerBI at 15, so member order
 * sets each number.
 */
namespace Valvavel.Shared.Enums
{
    public enum TemplateDatasourceTypes
    {
        RSS,
        XML,
        JSON,
        CSV,
        Facebook,
        Twitter,
        Instagram,
        Yammer,
        Countdown,
        CountUp,
        SwedishTrafficDeparturesInformation,
        NorwegianTrafficDeparturesInformation,
        FinnishTrafficDeparturesInformation,
        DanishTrafficDeparturesInformation,
        SharePoint,
        PowerBI
    }
}
