using System;
using System.Collections.Generic;
using UnityEngine;

namespace OfficePlanner
{
    /// <summary>One result of the engineer's tools (clearance, measure, heatmap), saved inside the plan snapshot.</summary>
    [Serializable] public class EngineeringRecord
    {
        public string assetId, kind, label;
        /// <summary>Heat map: base64, one byte a triangle (0 = no hit, else 1 + value / range * 254).</summary>
        public string map;
        public Vector3 point, direction;
        public float diameter, length, range, value;
        /// <summary>Clearance: the stretches (start, end) along the direction.</summary>
        public List<Vector2> segments;
        public float[] values;
        public bool visible = true;
    }

    [Serializable] public class EngineeringBundle { public List<EngineeringRecord> engineering = new List<EngineeringRecord>(); }

    [Serializable] public class EngineeringEnvelope { public EngineeringBundle plan; }
}
