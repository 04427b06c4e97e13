// Stand-in for the Lucene.Net 2.x QueryParser that SearchManager calls; Lucene.Net 4.8 does the
// work.
extern alias lucene;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Search;

namespace Lucene.Net.QueryParsers {
    public class QueryParser {
        private lucene::Lucene.Net.QueryParsers.Classic.QueryParser _parser;

        public QueryParser(string field, StandardAnalyzer analyzer) {
            _parser = new lucene::Lucene.Net.QueryParsers.Classic.QueryParser(lucene::Lucene.Net.Util.LuceneVersion.LUCENE_48, field, analyzer.Inner);
        }

        /// <summary>
        /// Throws on text that is not valid query syntax.
        /// </summary>
        public Query Parse(string text) {
            return new Query(_parser.Parse(text));
        }
    }
}
