/*
 * Supplies month and year lists: twelve months, each with an index, a name and a label padded to
 * two digits, and a run of calendar years starting at the current one. Each list is built on first
 * access and cached in a static field, so every caller gets the same List instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SydaLorConfigurator.StaticData
{
    static class Dates
    {
        public static List<IMonth> MonthList
        {
            get
            {
                // Built only once; later reads return this same list, so a change one caller makes
                // to it is seen by every other caller.
                if (months_ == null)
                {
                    months_ = new List<IMonth>();
                    months_.Add(new MonthInternal(1,  "January"));
                    months_.Add(new MonthInternal(2,  "February"));
                    months_.Add(new MonthInternal(3,  "March"));
                    months_.Add(new MonthInternal(4,  "April"));
                    months_.Add(new MonthInternal(5,  "May"));
                    months_.Add(new MonthInternal(6,  "June"));
                    months_.Add(new MonthInternal(7,  "July"));
                    months_.Add(new MonthInternal(8,  "August"));
                    months_.Add(new MonthInternal(9,  "September"));
                    months_.Add(new MonthInternal(10, "October"));
                    months_.Add(new MonthInternal(11, "November"));
                    months_.Add(new MonthInternal(12, "December"));
                }

                return months_;
            }
        }

        public static List<IYear> YearList
        {
            get
            {
                if (years_ == null)
                {
                    years_ = new List<IYear>();

                    // The span is fixed at first access: if that happens in year N, the list holds
                    // N through N+19 and does not move forward while the process runs.
                    int start_year = DateTime.Now.Year;
                    for (int y = 0; y < MAX_YEAR_SPAN; y++)
                    {
                        years_.Add(new YearInternal(start_year + y));
                    }
                }

                return years_;
            }
        }

        private class MonthInternal : IMonth
        {
            public MonthInternal(int index, string name)
            {
                Index = index;
                Name = name;

                var builder = new StringBuilder();
                // Pads single-digit indexes to two digits: index 3 gives "03 - March", while 12
                // gives "12 - December".
                if (Index < 10)
                {
                    builder.Append('0');
                }

                builder.Append(Index);
                builder.Append(" - ");
                builder.Append(Name);

                description_ = builder.ToString();
            }

            public int Index { get; private set; }
            public string Name { get; private set; }
            public string Description { get { return description_; } }

            private string description_;
        }

        private class YearInternal : IYear
        {
            public YearInternal(int year)
            {
                Year = year;
            }

            public int Year { get; private set; }
        }

        /// <summary>
        /// Number of consecutive years in YearList, counting the current one.
        /// </summary>
        private const int MAX_YEAR_SPAN = 20;

        private static List<IMonth> months_;
        private static List<IYear> years_;
    }
}
