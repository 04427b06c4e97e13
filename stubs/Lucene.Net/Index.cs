// Stand-in for the Lucene.Net 2.x IndexModifier and Term that SearchManager calls; Lucene.Net 4.8
// does the work.
extern alias lucene;
using System.IO;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;

namespace Lucene.Net.Index {
    public class Term {
        internal lucene::Lucene.Net.Index.Term Inner { get; private set; }

        public Term(string field, string text) {
            Inner = new lucene::Lucene.Net.Index.Term(field, text);
        }
    }

    /// <summary>
    /// Adds and deletes documents of the index at path. The 4.8 files are kept in a subfolder, so
    /// that the path itself holds no files, as SearchManager expects of a finished index.
    /// </summary>
    public class IndexModifier {
        /// <summary>
        /// The 4.8 index folder of path, with the backslashes of the caller's paths as separators.
        /// </summary>
        internal static lucene::Lucene.Net.Store.FSDirectory OpenDirectory(string path) {
            return lucene::Lucene.Net.Store.FSDirectory.Open(Path.Combine(path.Replace('\\', Path.DirectorySeparatorChar), "index"));
        }

        private lucene::Lucene.Net.Index.IndexWriter _writer;

        /// <summary>
        /// Without create, a missing index throws.
        /// </summary>
        public IndexModifier(string path, StandardAnalyzer analyzer, bool create) {
            lucene::Lucene.Net.Index.IndexWriterConfig config = new lucene::Lucene.Net.Index.IndexWriterConfig(lucene::Lucene.Net.Util.LuceneVersion.LUCENE_48, analyzer.Inner);
            config.OpenMode = create ? lucene::Lucene.Net.Index.OpenMode.CREATE : lucene::Lucene.Net.Index.OpenMode.APPEND;
            _writer = new lucene::Lucene.Net.Index.IndexWriter(OpenDirectory(path), config);
        }

        public void AddDocument(Document doc) {
            _writer.AddDocument(doc.Inner);
        }

        public void DeleteDocuments(Term term) {
            _writer.DeleteDocuments(term.Inner);
        }

        public void Flush() {
            _writer.Commit();
        }

        public void Optimize() {
            _writer.ForceMerge(1);
        }

        /// <summary>
        /// Commits and releases the index.
        /// </summary>
        public void Close() {
            _writer.Dispose();
        }
    }
}
