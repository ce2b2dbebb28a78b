namespace Nexus
{
    /// <summary>
    /// A heat/material row.
    /// </summary>
    public class ODBCHeatMaterial
    {
        #region Fields
        /// <summary>
        /// Holder for one heat/material row with no validation: numbers start at 0, strings at null
        /// and the sent flag at false until a setter runs.
        /// </summary>
        private int _heatNumber;
        private int _yearMade;
        private int _layer;
        /// <summary>
        /// Stored as float, which keeps about seven significant digits, so large weights or costs
        /// come back rounded.
        /// </summary>
        private float _materialWeight;
        private float _materialCost;
        /// <summary>
        /// Exposed as RowSent; this class only stores the flag and never changes it on its own.
        /// </summary>
        private bool _sent;
        private string _materialLocation;
        private string _materialCode;
        private string _materialDescr;
        private string _materialType;
        private string _physicalGroup;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ODBCHeatMaterial"/> class.
        /// </summary>
        public ODBCHeatMaterial()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the layer.
        /// </summary>
        /// <value>The layer.</value>
        public int Layer
        {
            get { return _layer;  }
            set { _layer = value; }
        }

        /// <summary>
        /// Gets or sets the year made.
        /// </summary>
        /// <value>The year made.</value>
        public int YearMade
        {
            get { return _yearMade;  }
            set { _yearMade = value; }
        }

        /// <summary>
        /// Gets the material descr.
        /// </summary>
        /// <value>The material descr.</value>
        public string MaterialDescr
        {
              // Although the summaries say "Gets", every property here also has a public setter,
              // so any holder of a row can change it.
              get { return _materialDescr;  }
              set { _materialDescr = value; }
        }

        /// <summary>
        /// Gets the type of the material.
        /// </summary>
        /// <value>The type of the material.</value>
        public string MaterialType
        {
              get { return _materialType;  }
              set { _materialType = value; }
        }
        /// <summary>
        /// Gets the physical group.
        /// </summary>
        /// <value>The physical group.</value>
        public string PhysicalGroup
        {
            get { return _physicalGroup;  }
            set { _physicalGroup = value; }
        }

        /// <summary>
        /// Gets the material location.
        /// </summary>
        /// <value>The material location.</value>
        public string MaterialLocation
        {
            get { return _materialLocation;  }
            set { _materialLocation = value; }
        }

        /// <summary>
        /// Gets the material code.
        /// </summary>
        /// <value>The material code.</value>
        public string MaterialCode
        {
            get  { return _materialCode;  }
            set { _materialCode = value; }
        }

        /// <summary>
        /// Gets the heat number.
        /// </summary>
        /// <value>The heat number.</value>
        public int HeatNumber
        {
            // A value of 0 means either unset or heat 0; the class cannot tell the two apart.
            get { return _heatNumber;  }
            set { _heatNumber = value; }
        }

        /// <summary>
        /// Gets the material weight.
        /// </summary>
        /// <value>The material weight.</value>
        public float MaterialWeight
        {
            get { return _materialWeight;  }
            set { _materialWeight = value; }
        }

        /// <summary>
        /// Gets the material cost.
        /// </summary>
        /// <value>The material cost.</value>
        public float MaterialCost
        {
            get { return _materialCost;  }
            set { _materialCost = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [row sent].
        /// </summary>
        /// <value><c>true</c> if [row sent]; otherwise, <c>false</c>.</value>
        public bool RowSent
        {
            get { return _sent;  }
            set { _sent = value; }
        }
        #endregion
    }
}
