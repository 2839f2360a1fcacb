/*
 * Tests SearchTree, which parses a query against the field names of a new library definition.
 * ToString gives back the parsed tree in a fixed form. That form, and the tree's JSON, must parse
 * back to the same tree. Unknown fields, operators and invalid values raise their own exceptions.
 */
using Pelnemex.Exceptions;
using Pelnemex.Query;
using Pelnemex.Setup.Exceptions;
using Xunit;

namespace Pelnemex.Tests
{
    public class SearchTreeTests
    {
        /// <summary>
        /// &gt;= gives From and &lt;= gives To. contains becomes Equals with * on both sides. A
        /// comma gives or, and a hyphen gives and not. Where terms are joined by and, the given
        /// form can list them in another order than the query did.
        /// </summary>
        [Theory]
        [InlineData("title = war", "title Equals 'war'")]
        [InlineData("number >= 5", "number From '5'")]
        [InlineData("title <> peace", "title NotEquals 'peace'")]
        [InlineData("number > 1 and number <= 10", "(number To '10') and (number Greater '1')")]
        [InlineData("title contains war", "title Equals '*war*'")]
        [InlineData("number > 1 and title contains war", "(title Equals '*war*') and (number Greater '1')")]
        [InlineData("(title = war or title = 'war and peace') and not number = 3", "((title Equals 'war') or (title Equals 'war and peace')) and not (number Equals '3')")]
        [InlineData("title = war,peace", "(title Equals 'war') or (title Equals 'peace')")]
        [InlineData("title = war-peace", "(title Equals 'war') and not (title Equals 'peace')")]
        [InlineData("priref = 12", "priref Equals '12'")]
        [InlineData("title = war sort number descending random 3", "title Equals 'war' sort number Descending random 3")]
        public void ExpressionIsParsedAndGivenBack(string expression, string expected)
        {
            var databaseInfo = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "library");

            Assert.Equal(expected, new SearchTree(databaseInfo, expression).ToString());
        }

        [Fact]
        public void GivenBackExpressionIsParsedToTheSameTree()
        {
            var databaseInfo = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "library");
            // The expression mixes and, not, <>, sort and random, so the given-back form covers
            // each of these parts.
            string text = new SearchTree(databaseInfo, "title = war and not number <> 3 sort number descending random 2").ToString();

            Assert.Equal(text, new SearchTree(databaseInfo, text).ToString());
        }

        [Fact]
        public void UnknownFieldOperatorOrValueIsRejected()
        {
            var databaseInfo = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "library");
            // An unknown field name, an unknown operator and a non-numeric priref each raise a
            // different exception.
            Assert.Throws<FieldNotFoundException>(() => new SearchTree(databaseInfo, "colour = red"));
            Assert.Throws<UnexpectedTokenException>(() => new SearchTree(databaseInfo, "title ?? war"));
            Assert.Throws<InvalidSearchValueException>(() => new SearchTree(databaseInfo, "priref = twelve"));
        }

        [Fact]
        public void JsonGivesTheSameTreeBack()
        {
            var databaseInfo = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "library");
            var tree = new SearchTree(databaseInfo, "title = war and not number = 3 sort title random 2");

            var back = SearchTree.FromJSon(tree.ToJSon());

            // The sort had no direction, so it comes back as Ascending.
            Assert.Equal("(title Equals 'war') and not (number Equals '3') sort title Ascending random 2", back.ToString());
        }
    }
}
