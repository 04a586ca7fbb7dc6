// Stand-in for the CAD toolkit (Selmevex.Core.Framework), not the real one: the toolkit factory that holds the open document.
using System;

using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.Factory
{
    public class CoreToolkitFactory
    {
        private ICadDocument cadDocument;

        public static CoreToolkitFactory Instance { get; } = new CoreToolkitFactory();

        public event EventHandler CadDocumentChanged;

        public ICadDocument GetCadDocument()
        {
            return cadDocument;
        }

        public void OpenCadDocument(ICadDocument document)
        {
            cadDocument = document;
            CadDocumentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
