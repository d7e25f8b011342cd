/*
 * Posts form values to the city pre-action provider and checks the object it hands back: values
 * whose ids match their auto ids pass through as posted, and a district auto id of -1 clears the
 * district.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 CityPreActionProvider through the host (its Execute over the form's values, which the
    /// platform runs as the provider's action).</summary>
    [Collection("host")]
    public class CityPreTests
    {
        private readonly HostFixture _host;

        public CityPreTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task ACityKeptAsItsParentsCopyGoesOnUnchanged()
        {
            var result = await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.CityPreActionProvider", new
            {
                defaultPKValue = 41,
                requestObject = new { cityname = "Hubli", cityautoid = 41, districtautoid = 7, cityid = 41, districtid = 7 }
            });

            // The object comes back as posted, name and districtid 7 included.
            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal("Hubli", (string)result["Result"]["Obj"]["cityname"]);
            Assert.Equal(7L, (long)result["Result"]["Obj"]["districtid"]);
            // PkValue echoes the posted defaultPKValue, 41.
            Assert.Equal(41L, (long)result["Result"]["PkValue"]);
        }
    
        [Fact]
        public async Task ADistrictRelinkedToAParentDistrictNotFoundIsCleared()
        {
            var result = await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.CityPreActionProvider", new
            {
                requestObject = new { cityname = "Hubli", cityautoid = 41, districtautoid = -1, cityid = 41, districtid = 7 }
            });

            // districtautoid -1 turns the posted districtid 7 into 0; no defaultPKValue is sent
            // here.
            Assert.Equal(0L, (long)result["Result"]["Obj"]["districtid"]);
        }
}
}
