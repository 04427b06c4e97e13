// Stand-in for the Lucene.Net 2.x searcher and hits that SearchManager calls; Lucene.Net 4.8 does
// the work.
extern alias lucene;
using System;
using Lucene.Net.Documents;
using Lucene.Net.Index;

namespace Lucene.Net.Search {
    public class Query {
        internal lucene::Lucene.Net.Search.Query Inner { get; private set; }

        internal Query(lucene::Lucene.Net.Search.Query inner) {
            Inner = inner;
        }
    }

    /// <summary>
    /// Searches the index that IndexModifier wrote at path.
    /// </summary>
    public class IndexSearcher {
        private lucene::Lucene.Net.Search.IndexSearcher _searcher;

        public IndexSearcher(string path) {
            _searcher = new lucene::Lucene.Net.Search.IndexSearcher(lucene::Lucene.Net.Index.DirectoryReader.Open(IndexModifier.OpenDirectory(path)));
        }

        /// <summary>
        /// All matching documents, best first.
        /// </summary>
        public Hits Search(Query query) {
            int count = Math.Max(1, _searcher.IndexReader.MaxDoc);
            return new Hits(_searcher, _searcher.Search(query.Inner, count).ScoreDocs);
        }

        /// <summary>
        /// Releases the index files.
        /// </summary>
        public void Close() {
            _searcher.IndexReader.Dispose();
        }
    }

    public class Hits {
        private lucene::Lucene.Net.Search.IndexSearcher _searcher;
        private lucene::Lucene.Net.Search.ScoreDoc[] _scoreDocs;

        internal Hits(lucene::Lucene.Net.Search.IndexSearcher searcher, lucene::Lucene.Net.Search.ScoreDoc[] scoreDocs) {
            _searcher = searcher;
            _scoreDocs = scoreDocs;
        }

        public int Length() {
            return _scoreDocs.Length;
        }

        public Document Doc(int i) {
            return new Document(_searcher.Doc(_scoreDocs[i].Doc));
        }
    }
}
