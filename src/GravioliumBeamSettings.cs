/*
 * Holds the tunable look of the beam: colour and width of two lines, the settings of two summed
 * sine waves, and the mote particles that travel along it. Load reads each key with TryGetValue,
 * so a key missing from the node keeps the field's current value, which is its default on a fresh
 * instance. No range checks happen here. The beam component clamps widths, counts, sizes and
 * variations when it copies these values in its copySettings step.
 */
namespace Blueshift
{
    /// <summary>
    /// ConfigNode DTO for the active component's beam visual section.
    /// </summary>
    public class GravioliumBeamSettings
    {
        public UnityEngine.Color plasmaColor = new UnityEngine.Color(0f, 0.35f, 1f, 0.30f);
        /// <summary>
        /// The plasma and mote defaults share one translucent blue with alpha 0.30, while the
        /// current line defaults to a nearly opaque alpha of 0.95.
        /// </summary>
        public UnityEngine.Color currentColor = new UnityEngine.Color(0.65f, 0.95f, 1f, 0.95f);
        public float plasmaWidth = 0.08f;
        public float currentWidth = 0.025f;
        /// <summary>
        /// This is the number of vertices in each of the two lines; the beam raises values below 2
        /// to 2 so that both endpoints exist.
        /// </summary>
        public int pointCount = 25;
        public float waveAmplitude = 0.055f;
        /// <summary>
        /// Cycles are whole sine periods over the beam's length and speed is radians of phase per
        /// second; the beam subtracts time for the primary wave and adds it for the secondary one.
        /// </summary>
        public float waveCycles = 3;
        public float waveSpeed = 9;
        public float secondaryWaveAmplitude = 0.018f;
        public float secondaryWaveCycles = 5;
        public float secondaryWaveSpeed = 5.5f;

        public bool motesEnabled = true;
        public UnityEngine.Color moteColor = new UnityEngine.Color(0f, 0.35f, 1f, 0.30f);
        public string moteTexturePath = "PrivaLin/Blueshift/FX/smoke3";
        public float moteDensity = 1.1f;
        public float moteTravelSpeed = 3f;
        /// <summary>
        /// This caps how many mote renderers may be visible; the visible count also scales with
        /// beam length times moteDensity.
        /// </summary>
        public int maxMotes = 8;
        public float moteMinSize = 0.165f;
        public float moteMaxSize = 0.45f;
        public float moteOrbitRadius = 0.045f;
        public float moteOrbitCycles = 1.5f;
        public float moteOrbitSpeed = 0.8f;
        public float moteSpeedVariation = 0.2f;
        public float moteBrightnessVariation = 0.25f;

        public void Load(ConfigNode node)
        {
            // A null node leaves every field unchanged.
            if (node == null) return;
            node.TryGetValue("plasmaColor", ref plasmaColor);
            node.TryGetValue("currentColor", ref currentColor);
            node.TryGetValue("plasmaWidth", ref plasmaWidth);
            node.TryGetValue("currentWidth", ref currentWidth);
            node.TryGetValue("pointCount", ref pointCount);
            node.TryGetValue("waveAmplitude", ref waveAmplitude);
            node.TryGetValue("waveCycles", ref waveCycles);
            node.TryGetValue("waveSpeed", ref waveSpeed);
            node.TryGetValue("secondaryWaveAmplitude", ref secondaryWaveAmplitude);
            node.TryGetValue("secondaryWaveCycles", ref secondaryWaveCycles);
            node.TryGetValue("secondaryWaveSpeed", ref secondaryWaveSpeed);

            node.TryGetValue("motesEnabled", ref motesEnabled);
            node.TryGetValue("moteColor", ref moteColor);
            node.TryGetValue("moteTexturePath", ref moteTexturePath);
            node.TryGetValue("moteDensity", ref moteDensity);
            node.TryGetValue("moteTravelSpeed", ref moteTravelSpeed);
            node.TryGetValue("maxMotes", ref maxMotes);
            node.TryGetValue("moteMinSize", ref moteMinSize);
            node.TryGetValue("moteMaxSize", ref moteMaxSize);
            node.TryGetValue("moteOrbitRadius", ref moteOrbitRadius);
            node.TryGetValue("moteOrbitCycles", ref moteOrbitCycles);
            node.TryGetValue("moteOrbitSpeed", ref moteOrbitSpeed);
            node.TryGetValue("moteSpeedVariation", ref moteSpeedVariation);
            node.TryGetValue("moteBrightnessVariation", ref moteBrightnessVariation);
        }
    }
}
