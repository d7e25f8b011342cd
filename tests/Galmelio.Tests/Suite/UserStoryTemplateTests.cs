/*
 * Posts a user story's doc parameters to the user-story template action provider through the
 * host's form endpoint. It then checks by SQL that a documentation row saved under the template id
 * now also exists under the new story id.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Suite
{
    /// <summary>006 UserStoryTemplateActionProvider through the host (its PostSaveFormActionProviderAsync,
    /// which the platform runs as the provider's action): the template story's documentation is copied.</summary>
    [Collection("host")]
    public class UserStoryTemplateTests
    {
        private readonly HostFixture _host;

        public UserStoryTemplateTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task TheTemplatesDocumentationIsCopiedToTheNewStory()
        {
            var template = NewId();
            // The story id is only sent in the request and never inserted here; one above the
            // template's id keeps the two ids apart.
            var story = template + 1;
            await SqlAsync("insert into galmeliopm_documentation (userstoryid, heading, summary, documentationindex, statusid, tenantid) values (@t, 'Scope', 'What is in', 2, 1, 1)", ("t", template));

            await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.UserStoryTemplateActionProvider", new
            {
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new[] { new { DocType = "galmeliopm_userstories", Parameters = new { userstoryid = story, code = "US-1", templateid = template } } }
                }
            });

            // Joining heading, summary and index into one string lets a single comparison check
            // all three copied columns, here Scope|What is in|2.
            var copied = (string)await SqlAsync("select heading || '|' || summary || '|' || documentationindex from galmeliopm_documentation where userstoryid = @s", ("s", story));
            Assert.Equal("Scope|What is in|2", copied);
        }
    }
}
