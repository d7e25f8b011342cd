using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Templates.Helpers
{
    /// <summary>Stand-in (Unibase platform): fills templates with data read through the db context.</summary>
    public class TemplateHelper
    {
        private readonly IDbContext _dbContext;

        public TemplateHelper(IDbContext dbContext) { _dbContext = dbContext; }
        public TemplateHelper() { }

        /// <summary>Replaces each {{token}} of the text by the default token of that name, else by the
        /// row's column of that name (case-insensitive); a token with neither stays as it is.</summary>
        public string GetTemplatedText(SelectRequest request, string text, Dictionary<string, string> defaultTokens, DataRow row)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return Regex.Replace(text, @"\{\{\s*([\w.-]+)\s*\}\}", m =>
            {
                var name = m.Groups[1].Value;
                if (defaultTokens != null)
                    foreach (var token in defaultTokens)
                        if (string.Equals(token.Key, name, StringComparison.OrdinalIgnoreCase)) return token.Value;
                if (row != null && row.Table.Columns.Contains(name))
                {
                    var value = row[name];
                    return value == null || value is DBNull ? string.Empty : value.ToString();
                }
                return m.Value;
            });
        }

        public Task<string> GetTemplatedTextAsync(SelectRequest request, string text, Dictionary<string, string> defaultTokens, DataRow row) =>
            Task.FromResult(GetTemplatedText(request, text, defaultTokens, row));
    }
}
