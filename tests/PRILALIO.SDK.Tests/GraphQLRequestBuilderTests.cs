/*
 * Checks that GraphQLRequestBuilder writes a type's properties as a selection set, with a string
 * property as a bare name and a class-typed property as a nested block.
 */
using PRILALIO.SDK.Internal.Util;
using Xunit;

namespace PRILALIO.SDK.Tests
{
    public class GraphQLRequestBuilderTests
    {
        private class Owner { public string Name { get; set; } }
        private class Query { public string Id { get; set; } public Owner Owner { get; set; } }

        [Fact]
        public void NestsABlockForEachClassProperty()
        {
            Assert.Equal("{ Id Owner{ Name } }", new GraphQLRequestBuilder(typeof(Query)).Build());
        }
    }
}
