/*
 * Parses a details reply in the backend's JSON shape into a GetDetailsResponse with FromJson, maps
 * it through FromGetDetailsResponse and checks each field. Plain strings and flags carry over,
 * while the text "null" and a whitespace-only string come out as null. A language tag with a
 * region and a country code become enum members, and both dates are parsed.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Account.Response;
using TinyJson;
using Xunit;

namespace PRILALIO.SDK.Tests.Internal
{
    public class AccountMapperTests
    {
        [Fact]
        public void MapsTheBackendDetailsAndReadsPlaceholdersAsUnset()
        {
            var response = ("{\"result\":\"OK\",\"account\":{\"email\":\"a@b.c\",\"isEmailVerified\":true,\"creationDate\":\"2020-01-02T03:04:05Z\",\"referer\":\"null\",\"source\":\" \"}," +
                "\"accountDetails\":{\"language\":\"de-DE\",\"country\":\"SE\",\"city\":\"Stockholm\",\"firstName\":\"null\",\"dateOfBirth\":\"2000-05-06\"}}")
                .FromJson<GetDetailsResponse>();

            var details = new GetDetailsResult().FromGetDetailsResponse(response);

            Assert.Equal("a@b.c", details.Email);
            Assert.True(details.IsEmailVerified);
            Assert.Equal(2020, details.CreationDate.Value.Year);
            Assert.Null(details.Referer);
            Assert.Null(details.Source);
            Assert.Null(details.FirstName);
            Assert.Equal(Language.de, details.Language);
            Assert.Equal(Country.SE, details.Country);
            Assert.Equal("Stockholm", details.City);
            // Only the date part is compared, so the test passes whatever time of day or offset
            // the mapper gives the parsed birth date.
            Assert.Equal(new DateTime(2000, 5, 6), details.DateOfBirth.Value.Date);
        }
    }
}
