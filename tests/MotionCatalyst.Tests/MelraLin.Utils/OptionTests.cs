/*
 * Checks the Option helpers: dictionary lookup into an Option, Select turning a null result into
 * None, ExecuteIfNone side effects, and the OrElse, Or, Where and ToList choices.
 */
using MelraLin.Utils.Maybe;
using Xunit;

namespace MotionCatalyst.Tests.MelraLinUtils
{
    public class OptionTests
    {
        [Fact]
        public void Missing_key_and_null_selection_both_give_none()
        {
            var results = new Dictionary<string, object> { ["speed"] = "fast" };
            var noneRan = 0;

            // "fast" cast to string succeeds, while the Uri cast gives null and so None; the
            // missing key is None as well, so ExecuteIfNone runs twice.
            var found = results.TryGetValue("speed").Select(v => v as string).ExecuteIfNone(() => noneRan++);
            var wrongType = results.TryGetValue("speed").Select(v => v as Uri).ExecuteIfNone(() => noneRan++);
            var missing = results.TryGetValue("angle").ExecuteIfNone(() => noneRan++);

            Assert.Equal("fast", found.OrElse("none"));
            Assert.True(wrongType.IsNone);
            Assert.True(missing.IsNone);
            Assert.Equal(2, noneRan);
            // Reading Value of None throws MissingValueException instead of returning a default.
            Assert.Throws<MissingValueException>(() => missing.Value);
        }

        [Fact]
        public void Or_and_where_choose_between_options()
        {
            Option<int> none = Option.None;

            // Or keeps an existing value and takes the factory's value for None; Where with a
            // failing predicate turns Some(3) into None.
            Assert.Equal(5, none.Or(() => 5).Value);
            Assert.Equal(3, Option.Some(3).Or(() => 5).Value);
            Assert.True(Option.Some(3).Where(v => v > 4).IsNone);
            Assert.Equal(new List<int> { 3 }, Option.Some(3).ToList());
            Assert.Empty(none.ToList());
        }
    }
}
