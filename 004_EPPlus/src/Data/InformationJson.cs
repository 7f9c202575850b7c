/*
 * Models information.json: a format version plus one entry per country code, each naming the
 * information page to show and whether to notify about it. An entry named "OTHER" serves as the
 * fallback for countries without their own entry.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EPPlus.Data
{
    public class InformationJson
    {
        private const string OTHER_COUNTRY_NAME = "OTHER";
        private const int DEFAULT_FORMAT_VERSION = 1;

        public int formatVersion { get; set; }

        public List<Country> countries { get; set; }

        public InformationJson()
        {
            Initilize();
        }

        private void Initilize()
        {
            formatVersion = DEFAULT_FORMAT_VERSION;
            countries = new List<Country>();
        }

        //国コードからテーブルを探し出し返却する
        public Country GetCountryData(string country)
        {
            // An exact match returns at once. Otherwise the last "OTHER" entry seen is returned,
            // or null when there is none. Every entry's country must be non-null.
            Country otherCountryObj = null;

            foreach (Country countryData in countries)
            {
                if (countryData.country.Equals(country))
                {
                    return countryData;
                }
                else if (countryData.country.Equals(OTHER_COUNTRY_NAME))
                {
                    otherCountryObj = countryData;
                }
            }

            return otherCountryObj;
        }

        public void UpdateCountry(Country data)
        {
            // The lookup may return the fallback entry. With [OTHER], updating with JP removes
            // OTHER and appends JP. data must be non-null.
            var target = GetCountryData(data.country);
            if (target != null)
            {
                countries.Remove(target);
            }
            countries.Add(data);
        }
    }

    public class Country
    {
        public string country { get; set; }
        public string informationId { get; set; }
        public bool isNotification { get; set; }
    }
}
