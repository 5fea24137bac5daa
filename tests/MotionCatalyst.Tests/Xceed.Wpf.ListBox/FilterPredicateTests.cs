/*
 * Checks that PredicateBuilder turns filter expressions into predicates over plain objects, by
 * running each predicate over three fixed takes and comparing the names that pass, in array order.
 */
using Xceed.Wpf.Data;
using Xunit;

namespace MotionCatalyst.Tests.XceedListBox
{
    // The list box filters its data source with predicates built from filter expressions; these run
    // over plain objects, without WPF.
    public class FilterPredicateTests
    {
        public class Take
        {
            public string Name { get; set; }
            public int Club { get; set; }
            public double? Speed { get; set; }
        }

        /// <summary>
        /// A mixed-case name, distinct clubs and a null Speed on the putt cover the cases the tests
        /// need.
        /// </summary>
        private static readonly Take[] Takes =
        {
            new Take { Name = "Driver swing", Club = 1, Speed = 105.5 },
            new Take { Name = "Iron swing", Club = 7, Speed = 85.0 },
            new Take { Name = "putt", Club = 12, Speed = null },
        };

        /// <summary>
        /// A null expression is passed straight through here by No_filter_keeps_every_item.
        /// </summary>
        private static string[] Filter(FilterExpressionBase expression)
        {
            var predicate = new PredicateBuilder(expression).ToPredicate<Take>();
            return Takes.Where(predicate).Select(t => t.Name).ToArray();
        }

        [Theory]
        [InlineData(false, new[] { "Iron swing" })]
        [InlineData(true, new string[0])]
        public void Contains_follows_case_sensitivity(bool isCaseSensitive, string[] expected)
        {
            var filter = new FilterExpression("Name", FilterOperator.Contains, "iron", isCaseSensitive);

            // EndsWith SWING ignores case and matches both swings, so the AND leaves Iron swing
            // when Contains iron ignores case and nothing when it is case-sensitive.
            Assert.Equal(expected, Filter(new AndFilterExpression(filter, new FilterExpression("Name", FilterOperator.EndsWith, "SWING", false))));
        }

        [Fact]
        public void Equal_converts_the_filter_value_to_the_member_type()
        {
            // The string "7" has to be converted to int to match Club 7.
            Assert.Equal(new[] { "Iron swing" }, Filter(new FilterExpression("Club", FilterOperator.Equal, "7")));
        }

        [Theory]
        [InlineData(FilterOperator.GreaterThan, 90.0, new[] { "Driver swing" })]
        [InlineData(FilterOperator.LessThanOrEqual, 90.0, new[] { "Iron swing" })]
        [InlineData(FilterOperator.NotEqual, 85.0, new[] { "Driver swing", "putt" })]
        public void Orderings_never_match_a_missing_value(FilterOperator filterOperator, double value, string[] expected)
        {
            // The putt's Speed is null: GreaterThan and LessThanOrEqual 90 both leave it out,
            // while NotEqual 85 keeps it.
            Assert.Equal(expected, Filter(new FilterExpression("Speed", filterOperator, value)));
        }

        [Fact]
        public void Or_and_not_combine_conditions()
        {
            var driverOrPutter = new OrFilterExpression(
                new FilterExpression("Club", FilterOperator.Equal, 1),
                new FilterExpression("Name", FilterOperator.StartsWith, "pu", true));

            Assert.Equal(new[] { "Driver swing", "putt" }, Filter(driverOrPutter));
            // Not inverts the whole Or, leaving the only take with neither Club 1 nor a name
            // starting with "pu".
            Assert.Equal(new[] { "Iron swing" }, Filter(new NotFilterExpression(driverOrPutter)));
        }

        [Fact]
        public void Contained_in_matches_any_listed_value()
        {
            Assert.Equal(new[] { "Iron swing", "putt" }, Filter(new FilterExpression("Club", FilterOperator.ContainedIn, new[] { 7, 12 })));
        }

        [Fact]
        public void No_filter_keeps_every_item()
        {
            Assert.Equal(3, Filter(null).Length);
        }
    }
}
