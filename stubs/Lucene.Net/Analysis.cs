// Stand-in for the Lucene.Net 2.x analyzer that SearchManager calls; Lucene.Net 4.8 does the work.
extern alias lucene;

namespace Lucene.Net.Analysis.Standard {
    /// <summary>
    /// The 4.8 StandardAnalyzer, with its English stop words, as the 2.x one had.
    /// </summary>
    public class StandardAnalyzer {
        internal lucene::Lucene.Net.Analysis.Standard.StandardAnalyzer Inner { get; private set; }

        public StandardAnalyzer() {
            Inner = new lucene::Lucene.Net.Analysis.Standard.StandardAnalyzer(lucene::Lucene.Net.Util.LuceneVersion.LUCENE_48);
        }
    }
}
