// Stand-in for System.Data.Entity.Design's PluralizationService, which Mono does not ship:
// it hands on to EntityFramework 6's EnglishPluralizationService.
using System.Data.Entity.Infrastructure.Pluralization;
using System.Globalization;

namespace System.Data.Entity.Design.PluralizationServices
{
    public abstract class PluralizationService
    {
        public static PluralizationService CreateService(CultureInfo culture)
        {
            if (culture.TwoLetterISOLanguageName != "en")
            {
                throw new NotImplementedException("Only English pluralization is supported.");
            }
            return new EnglishService();
        }

        /// <summary>
        /// Unlike the library class, there is no Singularize, IsPlural or IsSingular here.
        /// </summary>
        public abstract string Pluralize(string word);

        private sealed class EnglishService : PluralizationService
        {
            private readonly EnglishPluralizationService _english = new EnglishPluralizationService();

            public override string Pluralize(string word)
            {
                return _english.Pluralize(word);
            }
        }
    }
}
