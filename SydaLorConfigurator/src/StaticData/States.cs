/*
 * Holds fixed lookup lists: US state codes with their names, and the accepted credit card type
 * labels. Each list is created the first time its property is read and kept in a static field. All
 * callers therefore share one List instance and see any changes made to it.
 */
using System.Collections.Generic;

namespace SydaLorConfigurator.StaticData
{
    static class States
    {
        public static List<IState> StateList
        {
            get
            {
                // Initialize runs only while the field is null, so its entries are added once.
                if (states_ == null)
                {
                    Initialize();
                }

                return states_;
            }
        }
        
        /// <summary>
        /// Adds 51 entries, the fifty states plus the District of Columbia, ordered by name; each
        /// pairs a two-letter code with a display name.
        /// </summary>
        private static void Initialize()
        {
            states_ = new List<IState>();
            states_.Add(new StateInternal("AL",	"Alabama"));
            states_.Add(new StateInternal("AK",	"Alaska"));
            states_.Add(new StateInternal("AZ",	"Arizona"));
            states_.Add(new StateInternal("AR",	"Arkansas"));
            states_.Add(new StateInternal("CA",	"California"));
            states_.Add(new StateInternal("CO",	"Colorado"));
            states_.Add(new StateInternal("CT",	"Connecticut"));
            states_.Add(new StateInternal("DE",	"Delaware"));
            // Included alongside the states and placed by name, so it sits between Delaware and
            // Florida.
            states_.Add(new StateInternal("DC",	"District Of Columbia"));
            states_.Add(new StateInternal("FL",	"Florida"));
            states_.Add(new StateInternal("GA",	"Georgia"));
            states_.Add(new StateInternal("HI",	"Hawaii"));
            states_.Add(new StateInternal("ID",	"Idaho"));
            states_.Add(new StateInternal("IL",	"Illinois"));
            states_.Add(new StateInternal("IN",	"Indiana"));
            states_.Add(new StateInternal("IA",	"Iowa"));
            states_.Add(new StateInternal("KS",	"Kansas"));
            states_.Add(new StateInternal("KY",	"Kentucky"));
            states_.Add(new StateInternal("LA",	"Louisiana"));
            states_.Add(new StateInternal("ME",	"Maine"));
            states_.Add(new StateInternal("MD",	"Maryland"));
            states_.Add(new StateInternal("MA",	"Massachusetts"));
            states_.Add(new StateInternal("MI",	"Michigan"));
            states_.Add(new StateInternal("MN",	"Minnesota"));
            states_.Add(new StateInternal("MS",	"Mississippi"));
            states_.Add(new StateInternal("MO",	"Missouri"));
            states_.Add(new StateInternal("MT",	"Montana"));
            states_.Add(new StateInternal("NE",	"Nebraska"));
            states_.Add(new StateInternal("NV",	"Nevada"));
            states_.Add(new StateInternal("NH",	"New Hampshire"));
            states_.Add(new StateInternal("NJ",	"New Jersey"));
            states_.Add(new StateInternal("NM",	"New Mexico"));
            states_.Add(new StateInternal("NY",	"New York"));
            states_.Add(new StateInternal("NC",	"North Carolina"));
            states_.Add(new StateInternal("ND",	"North Dakota"));
            states_.Add(new StateInternal("OH",	"Ohio"));
            states_.Add(new StateInternal("OK",	"Oklahoma"));
            states_.Add(new StateInternal("OR",	"Oregon"));
            states_.Add(new StateInternal("PA",	"Pennsylvania"));
            states_.Add(new StateInternal("RI",	"Rhode Island"));
            states_.Add(new StateInternal("SC",	"South Carolina"));
            states_.Add(new StateInternal("SD",	"South Dakota"));
            states_.Add(new StateInternal("TN",	"Tennessee"));
            states_.Add(new StateInternal("TX",	"Texas"));
            states_.Add(new StateInternal("UT",	"Utah"));
            states_.Add(new StateInternal("VT",	"Vermont"));
            states_.Add(new StateInternal("VA",	"Virginia"));
            states_.Add(new StateInternal("WA",	"Washington"));
            states_.Add(new StateInternal("WV",	"West Virginia"));
            states_.Add(new StateInternal("WI",	"Wisconsin"));
            states_.Add(new StateInternal("WY",	"Wyoming"));
        }
        /// <summary>
        /// Code and State are set in the constructor, and their setters are private to this class.
        /// </summary>
        private class StateInternal : IState
        {
            public StateInternal(string code, string state)
            {
                Code = code;
                State = state;
            }
            public string Code { get; private set; }
            public string State { get; private set; }
        }

        /// <summary>
        /// Null until StateList is first read.
        /// </summary>
        private static List<IState> states_;
    }

    /// <summary>
    /// Provides the card type labels as plain strings, built and cached on first access in the same
    /// way as the state list.
    /// </summary>
    static class CreditCardTypes
    {
        public static List<string> SupportedCreditTypes
        {
            get
            {
                // Three labels in a fixed order; the list is shared, so a caller who adds to it
                // changes what every later reader gets.
                if (types_ == null)
                {
                    types_ = new List<string>();
                    types_.Add("Visa Card");
                    types_.Add("Master Card");
                    types_.Add("American Express");
                }

                return types_;
            }
        }

        private static List<string> types_;
    }
}
