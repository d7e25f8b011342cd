using Unibase.Platform.Data;

namespace Unibase.Platform.Templates.Helpers
{
    /// <summary>Stand-in (Unibase platform): fills templates with data read through the db context.</summary>
    public class TemplateHelper
    {
        private readonly IDbContext _dbContext;

        public TemplateHelper(IDbContext dbContext) { _dbContext = dbContext; }
    }
}
