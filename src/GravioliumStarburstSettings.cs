/*
 * Holds the settings for a starburst particle effect: texture, colour, emission rate and particle
 * cap, plus min and max ranges for lifetime, size and radial speed, a backscatter speed and a
 * brightness variation. Load copies only the keys present in the node and applies no range checks,
 * so each min/max pair keeps whatever order the config gives it.
 */
namespace Blueshift
{
    /// <summary>
    /// ConfigNode DTO for a Graviolium starburst particle effect.
    /// </summary>
    public class GravioliumStarburstSettings
    {
        public bool enabled = true;
        public string particleTexturePath = "PrivaLin/Blueshift/FX/smoke3";
        /// <summary>
        /// This defaults to the same translucent blue and texture path as the beam's motes.
        /// </summary>
        public UnityEngine.Color particleColor = new UnityEngine.Color(0f, 0.35f, 1f, 0.30f);
        public float emissionRate = 24;
        public int maxParticles = 32;
        public float minLifetime = 0.18f;
        public float maxLifetime = 0.35f;
        public float minSize = 0.05f;
        public float maxSize = 0.15f;
        public float minRadialSpeed = 0.45f;
        public float maxRadialSpeed = 1.0f;
        public float backscatterSpeed = 0.2f;
        public float brightnessVariation = 0.2f;

        public void Load(ConfigNode node)
        {
            // A null node leaves every field at its current value.
            if (node == null) return;
            node.TryGetValue("enabled", ref enabled);
            node.TryGetValue("particleTexturePath", ref particleTexturePath);
            node.TryGetValue("particleColor", ref particleColor);
            node.TryGetValue("emissionRate", ref emissionRate);
            node.TryGetValue("maxParticles", ref maxParticles);
            node.TryGetValue("minLifetime", ref minLifetime);
            node.TryGetValue("maxLifetime", ref maxLifetime);
            node.TryGetValue("minSize", ref minSize);
            node.TryGetValue("maxSize", ref maxSize);
            node.TryGetValue("minRadialSpeed", ref minRadialSpeed);
            node.TryGetValue("maxRadialSpeed", ref maxRadialSpeed);
            node.TryGetValue("backscatterSpeed", ref backscatterSpeed);
            node.TryGetValue("brightnessVariation", ref brightnessVariation);
        }
    }
}
