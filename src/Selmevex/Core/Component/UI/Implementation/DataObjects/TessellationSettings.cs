/*
 * Holds tessellation and mesh-optimization preferences as bindable properties. Each setter
 * compares the new value with the stored one, and only when they differ does it store the value
 * and raise PropertyChanged with the property's name. This way bound views refresh once per real
 * change. The event is raised directly on the caller's thread, and nothing here marshals it to a
 * UI thread. Fields start at fixed defaults, and no setter validates ranges.
 */
using System.ComponentModel;
using Selmevex.Core.Framework.CommandSets;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects {
    /// <summary>
    /// Bridge class to send user preferences to the Heidi translator for tessellation.
    /// </summary>
    public class TessellationSettings : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Facet angle, chord height and maximum size all start at zero.
        /// </summary>
        private double facetAngle = 0;
        private double facetChordHeight = 0;
        private double facetMaxSize = 0;

        /// <summary>
        /// Mesh-optimization defaults are 50 for polygons and 30 for smoothing, with color
        /// boundaries not preserved and a hole size range of 0 to 1.
        /// </summary>
        private double meshOptimizationPolygons = 50;
        private double meshOptimizationSmoothing = 30;
        private bool meshOptimizationPreserveColorBoundaries = false;
        private double meshOptimizationMinHoleSize = 0;
        private double meshOptimizationMaxHoleSize = 1;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value, just as the clipping flag
        /// below starts false.
        /// </summary>
        private TessellationType tessellateType;
        private double meshOptimizationHolePlanarAngleTolerance = 0;

        private bool incorporateClippingPlanes;

        public bool IncorporateClippingPlanes {
            get { return incorporateClippingPlanes; }
            set {
                // Equal values are ignored, so assigning the current value again raises no event.
                if (incorporateClippingPlanes != value) {
                    incorporateClippingPlanes = value;
                    FirePropertyChanged("IncorporateClippingPlanes");
                }
            }
        }
        public TessellationType TessellateType {
            get { return tessellateType; }
            set {
                if (tessellateType != value) {
                    tessellateType = value;
                    FirePropertyChanged("TessellateType");
                }
            }
        }
        public double FacetAngle {
            get { return facetAngle; }
            set {
                // For the double properties, assigning NaN raises the event every time, since NaN
                // never compares equal to itself.
                if (facetAngle != value) {
                    facetAngle = value;
                    FirePropertyChanged("FacetAngle");
                }
            }
        }

        public double FacetChordHeight {
            get { return facetChordHeight; }
            set {
                if (facetChordHeight != value) {
                    facetChordHeight = value;
                    FirePropertyChanged("FacetChordHeight");
                }
            }
        }

        public double FacetMaxSize {
            get { return facetMaxSize; }
            set {
                if (facetMaxSize != value) {
                    facetMaxSize = value;
                    FirePropertyChanged("FacetMaxSize");
                }
            }
        }

        public double MeshOptimizationPolygons {
            get { return meshOptimizationPolygons; }
            set {
                if (meshOptimizationPolygons != value) {
                    meshOptimizationPolygons = value;
                    FirePropertyChanged("MeshOptimizationPolygons");
                }
            }
        }
        public double MeshOptimizationSmoothing {
            get { return meshOptimizationSmoothing; }
            set {
                if (meshOptimizationSmoothing != value) {
                    meshOptimizationSmoothing = value;
                    FirePropertyChanged("MeshOptimizationSmoothing");
                }
            }
        }
        public bool MeshOptimizationPreserveColorBoundaries {
            get { return meshOptimizationPreserveColorBoundaries; }
            set {
                if (meshOptimizationPreserveColorBoundaries != value) {
                    meshOptimizationPreserveColorBoundaries = value;
                    FirePropertyChanged("MeshOptimizationPreserveColorBoundaries");
                }
            }
        }

        public double MeshOptimizationMinHoleSize {
            get { return meshOptimizationMinHoleSize; }
            set {
                if (meshOptimizationMinHoleSize != value) {
                    meshOptimizationMinHoleSize = value;
                    FirePropertyChanged("MeshOptimizationMinHoleSize");
                }
            }
        }

        /// <summary>
        /// A minimum larger than this maximum is accepted as is, because each setter checks only
        /// its own field.
        /// </summary>
        public double MeshOptimizationMaxHoleSize {
            get { return meshOptimizationMaxHoleSize; }
            set {
                if (meshOptimizationMaxHoleSize != value) {
                    meshOptimizationMaxHoleSize = value;
                    FirePropertyChanged("MeshOptimizationMaxHoleSize");
                }
            }
        }

        public double MeshOptimizationHolePlanarAngleTolerance {
            get { return meshOptimizationHolePlanarAngleTolerance; }
            set {
                if (meshOptimizationHolePlanarAngleTolerance != value) {
                    meshOptimizationHolePlanarAngleTolerance = value;
                    FirePropertyChanged("MeshOptimizationHolePlanarAngleTolerance");
                }
            }
        }

        void FirePropertyChanged(string propertyName) {
            // The null check skips the call when no handler is attached, since invoking a null
            // event would throw.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
