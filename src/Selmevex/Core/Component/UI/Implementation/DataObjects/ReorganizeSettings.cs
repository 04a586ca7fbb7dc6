/*
 * Holds the reorganize choices edited in the UI: the restructure type, the source location, the
 * collapse-assembly choice and the referenced part. Each setter raises PropertyChanged, named
 * after its property, only when the assigned value differs from the current one. Clone returns a
 * new settings object that holds the same four values.
 */
using System;
using System.ComponentModel;

using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class ReorganizeSettings : IReorganizeSettings, INotifyPropertyChanged, ICloneable
    {
        private RestructureType restructureType;
        private ICadComponentOccurrence sourceLocation;
        /// <summary>
        /// Nullable, so null, false and true are three distinct states, and going from false to
        /// null fires a change.
        /// </summary>
        private bool? collapseAssembly;
        private ICoreFingerprint referencedPart;

        public event PropertyChangedEventHandler PropertyChanged;
        private void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public RestructureType RestructureType
        {
            get { return restructureType; }
            set
            {
                if (restructureType != value)
                {
                    restructureType = value;
                    FirePropertyChanged("RestructureType");
                }
            }
        }

        public ICadComponentOccurrence SourceLocation
        {
            get { return sourceLocation; }
            set
            {
                // The operands are interface types, so != compares references and only a different
                // object counts as a change.
                if (sourceLocation != value)
                {
                    sourceLocation = value;
                    FirePropertyChanged("SourceLocation");
                }
            }
        }

        public bool? CollapseAssembly
        {
            get { return collapseAssembly; }
            set
            {
                if (collapseAssembly != value)
                {
                    collapseAssembly = value;
                    FirePropertyChanged("CollapseAssembly");
                }
            }
        }

        public ICoreFingerprint ReferencedPart
        {
            get { return referencedPart; }
            set
            {
                // Reference comparison as well: an equal but separate fingerprint object still
                // fires a change.
                if (referencedPart != value)
                {
                    referencedPart = value;
                    FirePropertyChanged("ReferencedPart");
                }
            }
        }

        /// <summary>
        /// A plain flag that the ReferencedPart setter never sets and Clone does not copy.
        /// </summary>
        public bool ReferencedPartChanged { get; set; }

        public object Clone()
        {
            // The copy is shallow: the occurrence and fingerprint objects are shared, the new
            // object has no subscribers so the initializer fires nothing, and
            // ReferencedPartChanged starts false.
            return new ReorganizeSettings
            {
                CollapseAssembly = CollapseAssembly,
                ReferencedPart = ReferencedPart,
                RestructureType = RestructureType,
                SourceLocation = SourceLocation
            };
        }
    }
}
