/*
 * Sprays a stream of glowing particles outward from an impact point across the plane facing a
 * given normal, for as long as the effect plays. Play copies and clamps the caller's settings,
 * then builds the particle system and its material on first use. It then textures the material and
 * places the object at the impact pose. The built-in emission is turned off, so each Update emits
 * particles by hand at the configured rate. Every particle gets a random direction, speed,
 * lifetime, size and brightness from a small seeded generator. StopEffect, also run on destroy,
 * clears the particles.
 */
using UnityEngine;

namespace Blueshift
{
    public class RALNELORGravioliumStarburst : MonoBehaviour
    {
        private const string ParticleShaderName = "Legacy Shaders/Particles/Additive";

        /// <summary>
        /// Play copies the caller's values into this private instance, so later edits to the
        /// caller's object have no effect until the next Play.
        /// </summary>
        private readonly GravioliumStarburstSettings settings = new GravioliumStarburstSettings();
        private ParticleSystem particleSystemFX;
        private ParticleSystemRenderer particleRenderer;
        private Material particleMaterial;
        private Vector3 impactPosition;
        private Vector3 impactNormal = Vector3.forward;
        /// <summary>
        /// Holds the fractional particles still owed between frames, so low rates still emit over
        /// time.
        /// </summary>
        private float emissionAccumulator;
        /// <summary>
        /// The fixed seed makes every instance produce the same random sequence.
        /// </summary>
        private uint randomState = 0x7F4A7C15u;
        private bool isPlaying;

        public bool IsPlaying
        {
            get { return isPlaying; }
        }

        public void Play(Vector3 position, Vector3 normal, GravioliumStarburstSettings visualSettings)
        {
            // A null or disabled settings object stops and clears any running effect instead of
            // playing.
            if (visualSettings == null || !visualSettings.enabled)
            {
                StopEffect();
                return;
            }

            copySettings(visualSettings);
            ensureParticleSystem();
            // Building fails only when no additive shader exists; the error is already logged and
            // nothing plays.
            if (particleSystemFX == null)
            {
                return;
            }

            // This must follow ensureParticleSystem, because it writes to the material created
            // there.
            applySettings();
            // Posing before Play means the first Update emits from the new impact point.
            SetPose(position, normal);

            emissionAccumulator = 0f;
            isPlaying = true;
            particleSystemFX.Play(false);
        }

        public void SetPose(Vector3 position, Vector3 normal)
        {
            impactPosition = position;
            if (normal.sqrMagnitude > Mathf.Epsilon)
            {
                // A zero-length normal keeps the previous direction, which starts as forward.
                impactNormal = normal.normalized;
            }

            transform.position = impactPosition;
            transform.rotation = Quaternion.LookRotation(impactNormal);
        }

        public void StopEffect()
        {
            isPlaying = false;
            emissionAccumulator = 0f;
            if (particleSystemFX != null)
            {
                particleSystemFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        private void Update()
        {
            if (!isPlaying || particleSystemFX == null)
            {
                return;
            }

            emissionAccumulator += settings.emissionRate * Time.deltaTime;
            // Emission is capped at eight particles per frame. For example, a rate of 120 with a
            // 0.02 s frame gives 2.4, so two particles are emitted and 0.4 carries over.
            int count = Mathf.Min(8,
                Mathf.FloorToInt(emissionAccumulator));
            emissionAccumulator -= count;
            for (int index = 0; index < count; index++)
            {
                emitParticle();
            }
        }

        private void OnDestroy()
        {
            StopEffect();
            if (particleMaterial != null)
            {
                // The material was created with new Material, so this component owns it and
                // destroys it here.
                Destroy(particleMaterial);
            }
        }

        private void ensureParticleSystem()
        {
            if (particleSystemFX != null)
            {
                return;
            }

            Shader shader = Shader.Find(ParticleShaderName);
            if (shader == null)
            {
                // This older shader path is tried when the first name is not found.
                shader = Shader.Find("Particles/Additive");
            }
            if (shader == null)
            {
                Debug.LogError("[Blueshift:RALNELORGravioliumStarburst] Unable to find an additive particle shader; the starburst cannot be rendered.");
                return;
            }

            particleSystemFX = gameObject.AddComponent<ParticleSystem>();
            // Adding a ParticleSystem also adds its renderer, which is why GetComponent finds one
            // here.
            particleRenderer = gameObject.GetComponent<ParticleSystemRenderer>();
            particleMaterial = new Material(shader);
            particleMaterial.name = "Graviolium Starburst Material";
            particleRenderer.sharedMaterial = particleMaterial;
            particleRenderer.renderMode = ParticleSystemRenderMode.Billboard;
            particleRenderer.sortMode = ParticleSystemSortMode.YoungestInFront;

            ParticleSystem.MainModule main = particleSystemFX.main;
            main.playOnAwake = false;
            main.loop = true;
            // World space keeps emitted particles in place when SetPose later moves the object.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startSpeed = 0f;

            ParticleSystem.EmissionModule emission = particleSystemFX.emission;
            // Built-in emission and shape are off, so particles come only from emitParticle.
            emission.enabled = false;
            ParticleSystem.ShapeModule shape = particleSystemFX.shape;
            shape.enabled = false;

            particleSystemFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        private void copySettings(GravioliumStarburstSettings visualSettings)
        {
            if (visualSettings == null)
            {
                return;
            }

            settings.particleTexturePath = visualSettings.particleTexturePath;
            settings.particleColor = visualSettings.particleColor;
            settings.emissionRate = Mathf.Max(0f, visualSettings.emissionRate);
            settings.maxParticles = Mathf.Max(1, visualSettings.maxParticles);
            // The clamps keep every range ordered. For example, minLifetime 0 becomes 0.01, and a
            // maxLifetime of 0.005 is then raised to 0.01.
            settings.minLifetime = Mathf.Max(0.01f,
                visualSettings.minLifetime);
            settings.maxLifetime = Mathf.Max(settings.minLifetime, visualSettings.maxLifetime);
            settings.minSize = Mathf.Max(0f, visualSettings.minSize);
            settings.maxSize = Mathf.Max(settings.minSize, visualSettings.maxSize);
            settings.minRadialSpeed = Mathf.Max(0f, visualSettings.minRadialSpeed);
            settings.maxRadialSpeed = Mathf.Max(settings.minRadialSpeed, visualSettings.maxRadialSpeed);
            settings.backscatterSpeed = Mathf.Max(0f, visualSettings.backscatterSpeed);
            // Clamping to 0–1 keeps the lowest brightness factor, 1 - variation, from going
            // negative.
            settings.brightnessVariation = Mathf.Clamp01(visualSettings.brightnessVariation);
        }

        private void applySettings()
        {
            ParticleSystem.MainModule main = particleSystemFX.main;
            main.maxParticles = settings.maxParticles;

            Texture2D texture = null;
            if (!string.IsNullOrEmpty(settings.particleTexturePath) && GameDatabase.Instance != null)
            {
                texture = GameDatabase.Instance.GetTexture(settings.particleTexturePath, false);
            }
            if (texture == null && !string.IsNullOrEmpty(settings.particleTexturePath))
            {
                Debug.LogWarning("[Blueshift:RALNELORGravioliumStarburst] Particle texture not found: " +
                    settings.particleTexturePath + ". Using an untextured particle.");
            }

            // A missing texture falls back to plain white, so particles still show as flat colour.
            particleMaterial.mainTexture = texture != null ? texture : Texture2D.whiteTexture;
            if (particleMaterial.HasProperty("_TintColor"))
            {
                // White tint leaves each particle's start colour to decide its colour alone.
                particleMaterial.SetColor("_TintColor", Color.white);
            }
        }

        private void emitParticle()
        {
            Vector3 tangent = Vector3.Cross(impactNormal, Vector3.up);
            // When the normal is almost parallel to up, the cross product nearly vanishes, so
            // right is used to build the basis instead.
            if (tangent.sqrMagnitude <= 0.0001f)
            {
                tangent = Vector3.Cross(impactNormal, Vector3.right);
            }
            tangent.Normalize();
            Vector3 bitangent = Vector3.Cross(impactNormal, tangent).normalized;

            float angle = nextRandom() * Mathf.PI * 2f;
            // A uniform angle around the normal gives an evenly spread ring of directions.
            Vector3 radialDirection = tangent * Mathf.Cos(angle) + bitangent * Mathf.Sin(angle);
            float radialSpeed = Mathf.Lerp(settings.minRadialSpeed, settings.maxRadialSpeed, nextRandom());
            float normalSpeed = settings.backscatterSpeed * nextRandom();
            float brightness = Mathf.Lerp(1f - settings.brightnessVariation,
                1f + settings.brightnessVariation, nextRandom());
            Color color = settings.particleColor * brightness;
            color.a = Mathf.Clamp01(settings.particleColor.a * brightness);

            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
            emitParams.position = impactPosition;
            // The backscatter part points against the normal, adding to the radial spread.
            emitParams.velocity = radialDirection * radialSpeed - impactNormal * normalSpeed;
            emitParams.startLifetime = Mathf.Lerp(settings.minLifetime, settings.maxLifetime, nextRandom());
            emitParams.startSize = Mathf.Lerp(settings.minSize, settings.maxSize, nextRandom());
            emitParams.startColor = color;
            particleSystemFX.Emit(emitParams, 1);
        }

        private float nextRandom()
        {
            // This is a linear congruential step; the uint arithmetic wraps modulo 2^32.
            randomState = randomState * 1664525u + 1013904223u;
            // The low 24 bits are divided by 16777215, so results span 0 to 1 inclusive.
            return (randomState & 0x00FFFFFFu) / 16777215f;
        }
    }
} // end namespace
