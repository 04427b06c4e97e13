// Stand-in for the Lucene.Net 2.x documents and fields that SearchManager calls; Lucene.Net 4.8
// does the work.
extern alias lucene;
using System.IO;
using System.Text;

namespace Lucene.Net.Documents {
    public class Document {
        internal lucene::Lucene.Net.Documents.Document Inner { get; private set; }

        public Document() : this(new lucene::Lucene.Net.Documents.Document()) {
        }

        internal Document(lucene::Lucene.Net.Documents.Document inner) {
            Inner = inner;
        }

        public void Add(Field field) {
            Inner.Add(field.Inner);
        }

        /// <summary>
        /// The stored values of the field; fields read from a reader are not stored.
        /// </summary>
        public string[] GetValues(string name) {
            return Inner.GetValues(name);
        }
    }

    public class Field {
        public enum Store {
            YES
        }

        public enum Index {
            UN_TOKENIZED
        }

        internal lucene::Lucene.Net.Documents.Field Inner { get; private set; }

        /// <summary>
        /// Tokenized and not stored.
        /// </summary>
        public Field(string name, TextReader reader) {
            Inner = new lucene::Lucene.Net.Documents.TextField(name, reader);
        }

        /// <summary>
        /// Stored and indexed as one term. 4.8 refuses a term longer than its limit, which 2.x
        /// took, so such a value is only stored; it can still be read back from a hit.
        /// </summary>
        public Field(string name, string value, Store store, Index index) {
            if (Encoding.UTF8.GetByteCount(value) > lucene::Lucene.Net.Index.IndexWriter.MAX_TERM_LENGTH) {
                Inner = new lucene::Lucene.Net.Documents.StoredField(name, value);
            } else {
                Inner = new lucene::Lucene.Net.Documents.StringField(name, value, lucene::Lucene.Net.Documents.Field.Store.YES);
            }
        }
    }
}
