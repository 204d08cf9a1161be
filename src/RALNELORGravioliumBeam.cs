/*
 * Renders a beam between two moving points as two world-space line renderers, a wide plasma line
 * and a thin current line, bent by two summed sine waves. Up to maxMotes short two-point lines
 * also run from source to target while orbiting the wave. Play builds the renderers and materials
 * on first use, clamps and copies the given settings, sizes the arrays, styles the lines and seeds
 * the motes. LateUpdate then rebuilds every vertex each frame from the stored transforms and local
 * offsets. A null or destroyed endpoint, whether from Play, SetEndpoints or LateUpdate, leads to
 * StopEffect, and OnDestroy frees the materials created here.
 */
using UnityEngine;

namespace Blueshift
{
    /// <summary>
    /// Draws the manipulator→target Graviolium beam as two animated <see cref="LineRenderer"/> sine waves with travelling motes.
    /// </summary>
    public class RALNELORGravioliumBeam : MonoBehaviour
    {
        private const string BeamShaderName = "Legacy Shaders/Particles/Additive";

        /// <summary>
        /// This is a private, clamped copy of the caller's settings. Play overwrites it field by
        /// field, so later edits to the caller's object have no effect until the next Play.
        /// </summary>
        private readonly GravioliumBeamSettings settings = new GravioliumBeamSettings();
        private LineRenderer plasmaRenderer;
        private LineRenderer currentRenderer;
        private Material plasmaMaterial;
        private Material currentMaterial;
        private Material moteMaterial;
        /// <summary>
        /// This holds the path last applied to moteMaterial; applyMoteTexture compares against it
        /// so the texture lookup runs only when the path changes.
        /// </summary>
        private string loadedMoteTexturePath;
        private Vector3[] plasmaPoints;
        private Vector3[] currentPoints;
        private LineRenderer[] moteRenderers;
        /// <summary>
        /// These are parallel arrays indexed by mote: moteProgress is the head's position along the
        /// beam in [0,1), moteSpeedScales is a per-mote speed factor, and moteSizes is the mote's
        /// world length. ensureMoteRenderers keeps them the same length as moteRenderers.
        /// </summary>
        private float[] moteProgress;
        private float[] moteSpeedScales;
        private float[] moteSizes;
        private Transform sourceTransform;
        private Transform targetTransform;
        private Vector3 sourceLocalOffset;
        private Vector3 targetLocalOffset;
        private bool isPlaying;
        /// <summary>
        /// animationStartTime anchors the wave phase and only Play resets it; lastMoteUpdateTime
        /// supplies the elapsed time for each mote step.
        /// </summary>
        private float animationStartTime;
        private float lastMoteUpdateTime;

        /// <summary>
        /// Indicates whether the beam is currently following two transforms.
        /// </summary>
        public bool IsPlaying { get { return isPlaying; } }

        /// <summary>
        /// Starts rendering a beam that follows two part/model-local endpoints.
        /// </summary>
        /// <param name="source">Manipulator transform; null stops the effect.</param>
        /// <param name="sourceOffset">Source endpoint in <paramref name="source"/> local space.</param>
        /// <param name="target">Target transform; null stops the effect.</param>
        /// <param name="targetOffset">Target endpoint in <paramref name="target"/> local space.</param>
        /// <param name="visualSettings">Beam visual settings; null keeps the current settings.</param>
        public void Play(Transform source, Vector3 sourceOffset, Transform target, Vector3 targetOffset, GravioliumBeamSettings visualSettings)
        {
            // A missing endpoint ends any running effect instead of starting one.
            if (source == null || target == null)
            {
                StopEffect();
                return;
            }

            // The renderers stay null if no additive shader was found, so the next check stops the
            // effect rather than dereferencing them.
            ensureRenderers();
            if (plasmaRenderer == null || currentRenderer == null)
            {
                StopEffect();
                return;
            }

            // The order matters here. Settings must be copied before ensurePointArrays sizes from
            // pointCount and before applyRendererSettings creates motes from maxMotes.
            // initializeMotes then seeds every mote, including ones just created.
            copySettings(visualSettings);
            ensurePointArrays();
            applyRendererSettings();
            sourceTransform = source;
            sourceLocalOffset = sourceOffset;
            targetTransform = target;
            targetLocalOffset = targetOffset;
            // Resetting the start time restarts the wave phase, which SetEndpoints leaves alone.
            animationStartTime = Time.time;
            lastMoteUpdateTime = Time.time;
            isPlaying = true;
            plasmaRenderer.enabled = true;
            currentRenderer.enabled = true;
            initializeMotes();
            updateBeam();
        }

        /// <summary>
        /// Updates a playing beam's moving endpoints without resetting the wave phase.
        /// </summary>
        /// <param name="source">Manipulator transform.</param>
        /// <param name="sourceOffset">Source endpoint in local space.</param>
        /// <param name="target">Target transform.</param>
        /// <param name="targetOffset">Target endpoint in local space.</param>
        public void SetEndpoints(Transform source, Vector3 sourceOffset, Transform target, Vector3 targetOffset)
        {
            // This neither enables rendering nor sets isPlaying, so it only shows while a Play is
            // active. A null endpoint is stored and then stops the effect.
            sourceTransform = source;
            sourceLocalOffset = sourceOffset;
            targetTransform = target;
            targetLocalOffset = targetOffset;
            if (sourceTransform == null || targetTransform == null) StopEffect();
        }

        /// <summary>
        /// Hides both sine-wave lines and the motes and stops following the configured endpoints.
        /// </summary>
        public void StopEffect()
        {
            // Renderers and materials are kept for a later Play; only visibility and the endpoint
            // references are cleared, and setMoteRenderersEnabled(0) hides every mote.
            isPlaying = false;
            sourceTransform = null;
            targetTransform = null;
            if (plasmaRenderer != null) plasmaRenderer.enabled = false;
            if (currentRenderer != null) currentRenderer.enabled = false;
            setMoteRenderersEnabled(0);
        }

        /// <summary>
        /// Running in LateUpdate lets the beam use this frame's final transform positions. A
        /// destroyed Unity transform compares equal to null, which stops the effect.
        /// </summary>
        private void LateUpdate()
        {
            if (!isPlaying) return;
            if (sourceTransform == null || targetTransform == null)
            {
                StopEffect();
                return;
            }
            updateBeam();
        }

        /// <summary>
        /// This destroys the three materials this component made with new Material. The mote
        /// material is shared, so it is destroyed once here rather than per mote.
        /// </summary>
        private void OnDestroy()
        {
            StopEffect();
            if (plasmaMaterial != null) UnityEngine.Object.Destroy(plasmaMaterial);
            if (currentMaterial != null) UnityEngine.Object.Destroy(currentMaterial);
            if (moteMaterial != null) UnityEngine.Object.Destroy(moteMaterial);
        }

        private void ensureRenderers()
        {
            // Both lines are created only once; later calls return at once.
            if (plasmaRenderer != null && currentRenderer != null) return;

            // The legacy additive particle shader name is tried first, then the older one. If
            // neither is found, both renderers stay null and every caller must check for that.
            Shader shader = Shader.Find(BeamShaderName);
            if (shader == null) shader = Shader.Find("Particles/Additive");
            if (shader == null)
            {
                Debug.LogError("[Blueshift:RALNELORGravioliumBeam] Unable to find an additive particle shader; the beam cannot be rendered.");
                return;
            }

            // Each line gets its own child object on this object's layer and its own material
            // instance.
            GameObject plasmaObject = new GameObject("Graviolium Plasma");
            plasmaObject.transform.SetParent(transform, false);
            plasmaObject.layer = gameObject.layer;
            plasmaRenderer = plasmaObject.AddComponent<LineRenderer>();
            plasmaMaterial = new Material(shader);
            plasmaMaterial.name = "Graviolium Plasma Material";
            plasmaRenderer.material = plasmaMaterial;

            GameObject currentObject = new GameObject("Graviolium Current");
            currentObject.transform.SetParent(transform, false);
            currentObject.layer = gameObject.layer;
            currentRenderer = currentObject.AddComponent<LineRenderer>();
            currentMaterial = new Material(shader);
            currentMaterial.name = "Graviolium Current Material";
            currentRenderer.material = currentMaterial;

            configureRenderer(plasmaRenderer);
            configureRenderer(currentRenderer);
        }

        /// <summary>
        /// This is the shared base setup for both lines and every mote. World-space points mean the
        /// child objects' transforms never offset them, the ribbons face the camera, and each
        /// renderer starts disabled until the beam positions it.
        /// </summary>
        private static void configureRenderer(LineRenderer lineRenderer)
        {
            lineRenderer.useWorldSpace = true;
            lineRenderer.alignment = LineAlignment.View;
            lineRenderer.textureMode = LineTextureMode.Stretch;
            lineRenderer.numCapVertices = 2;
            lineRenderer.numCornerVertices = 2;
            lineRenderer.receiveShadows = false;
            lineRenderer.enabled = false;
        }

        private void copySettings(GravioliumBeamSettings visualSettings)
        {
            // With null, the previous settings stay, which are the defaults on first use.
            if (visualSettings == null) return;
            settings.plasmaColor = visualSettings.plasmaColor;
            settings.currentColor = visualSettings.currentColor;
            settings.plasmaWidth = Mathf.Max(0f, visualSettings.plasmaWidth);
            settings.currentWidth = Mathf.Max(0f, visualSettings.currentWidth);
            // Widths, amplitudes, sizes and counts are floored at zero. pointCount is floored at 2
            // because updateBeam divides by pointCount - 1. Cycles and speeds stay signed, so a
            // negative speed reverses a wave's direction of travel.
            settings.pointCount = Mathf.Max(2, visualSettings.pointCount);
            settings.waveAmplitude = Mathf.Max(0f, visualSettings.waveAmplitude);
            settings.waveCycles = visualSettings.waveCycles;
            settings.waveSpeed = visualSettings.waveSpeed;
            settings.secondaryWaveAmplitude = Mathf.Max(0f, visualSettings.secondaryWaveAmplitude);
            settings.secondaryWaveCycles = visualSettings.secondaryWaveCycles;
            settings.secondaryWaveSpeed = visualSettings.secondaryWaveSpeed;

            settings.motesEnabled = visualSettings.motesEnabled;
            settings.moteColor = visualSettings.moteColor;
            settings.moteTexturePath = visualSettings.moteTexturePath;
            settings.moteDensity = Mathf.Max(0f, visualSettings.moteDensity);
            settings.moteTravelSpeed = Mathf.Max(0f, visualSettings.moteTravelSpeed);
            settings.maxMotes = Mathf.Max(0, visualSettings.maxMotes);
            settings.moteMinSize = Mathf.Max(0f, visualSettings.moteMinSize);
            // This is raised to at least moteMinSize, so a min of 0.3 and a max of 0.2 become 0.3
            // and 0.3, keeping the size Lerp in order.
            settings.moteMaxSize = Mathf.Max(settings.moteMinSize, visualSettings.moteMaxSize);
            settings.moteOrbitRadius = Mathf.Max(0f, visualSettings.moteOrbitRadius);
            settings.moteOrbitCycles = visualSettings.moteOrbitCycles;
            settings.moteOrbitSpeed = visualSettings.moteOrbitSpeed;
            // Variations are clamped to [0,1] so the factor range from 1-v to 1+v never goes
            // negative.
            settings.moteSpeedVariation = Mathf.Clamp01(visualSettings.moteSpeedVariation);
            settings.moteBrightnessVariation = Mathf.Clamp01(visualSettings.moteBrightnessVariation);
        }

        private void ensurePointArrays()
        {
            // Arrays are rebuilt only when pointCount changes; checking currentPoints alone works
            // because both arrays are always resized together.
            if (currentPoints != null && currentPoints.Length == settings.pointCount) return;
            plasmaPoints = new Vector3[settings.pointCount];
            currentPoints = new Vector3[settings.pointCount];
            plasmaRenderer.positionCount = settings.pointCount;
            currentRenderer.positionCount = settings.pointCount;
        }

        private void applyRendererSettings()
        {
            plasmaRenderer.startColor = settings.plasmaColor;
            plasmaRenderer.endColor = settings.plasmaColor;
            plasmaRenderer.startWidth = settings.plasmaWidth;
            plasmaRenderer.endWidth = settings.plasmaWidth;

            currentRenderer.startColor = settings.currentColor;
            currentRenderer.endColor = settings.currentColor;
            currentRenderer.startWidth = settings.currentWidth;
            currentRenderer.endWidth = settings.currentWidth;

            // With motes off, any existing mote renderers are hidden but kept.
            if (!settings.motesEnabled || settings.maxMotes <= 0) {
                setMoteRenderersEnabled(0);
                return;
            }

            ensureMoteRenderers();
            if (moteRenderers == null) return;
            applyMoteTexture();
            // This loop covers every mote renderer, including any left from an earlier, larger
            // maxMotes, because ensureMoteRenderers only grows the arrays.
            for (int index = 0; index < moteRenderers.Length; index++) {
                // Fixed seeds make each mote index get the same size and brightness on every Play.
                float randomSize = pseudoRandom(index, 1.7f);
                float brightnessScale = Mathf.Lerp(1f - settings.moteBrightnessVariation, 1f + settings.moteBrightnessVariation, pseudoRandom(index, 4.9f));
                // The brightness factor scales RGB and alpha alike. For example, a variation of
                // 0.25 gives a factor in [0.75, 1.25], and alpha 0.30 × 1.25 = 0.375, with alpha
                // capped at 1.
                Color moteColor = settings.moteColor * brightnessScale;
                moteColor.a = Mathf.Clamp01(settings.moteColor.a * brightnessScale);
                float moteSize = Mathf.Lerp(settings.moteMinSize, settings.moteMaxSize, randomSize);
                moteRenderers[index].startColor = moteColor;
                moteRenderers[index].endColor = moteColor;
                moteRenderers[index].startWidth = moteSize;
                moteRenderers[index].endWidth = moteSize;
                moteSizes[index] = moteSize;
            }
        }

        private void ensureMoteRenderers()
        {
            // The arrays only grow: when enough renderers already exist, nothing changes.
            int existingCount = moteRenderers != null ? moteRenderers.Length : 0;
            if (existingCount >= settings.maxMotes) return;

            LineRenderer[] updatedRenderers = new LineRenderer[settings.maxMotes];
            float[] updatedProgress = new float[settings.maxMotes];
            float[] updatedSpeedScales = new float[settings.maxMotes];
            float[] updatedSizes = new float[settings.maxMotes];
            // Existing renderers and their per-mote values are carried into the larger arrays.
            for (int index = 0; index < existingCount; index++) {
                updatedRenderers[index] = moteRenderers[index];
                updatedProgress[index] = moteProgress[index];
                updatedSpeedScales[index] = moteSpeedScales[index];
                updatedSizes[index] = moteSizes[index];
            }

            // All motes share one material built from the plasma material's shader, so the plasma
            // renderer must already exist.
            if (moteMaterial == null && settings.maxMotes > 0) {
                moteMaterial = new Material(plasmaMaterial.shader);
                moteMaterial.name = "Graviolium Mote Material";
            }

            for (int index = existingCount; index < settings.maxMotes; index++) {
                GameObject moteObject = new GameObject("Graviolium Mote " + index);
                moteObject.transform.SetParent(transform, false);
                moteObject.layer = gameObject.layer;
                LineRenderer moteRenderer = moteObject.AddComponent<LineRenderer>();
                configureRenderer(moteRenderer);
                moteRenderer.positionCount = 2;
                moteRenderer.numCapVertices = 3;
                // sharedMaterial assigns the single material without making per-renderer copies,
                // so setting its texture changes every mote.
                moteRenderer.sharedMaterial = moteMaterial;
                updatedRenderers[index] = moteRenderer;
            }

            moteRenderers = updatedRenderers;
            moteProgress = updatedProgress;
            moteSpeedScales = updatedSpeedScales;
            moteSizes = updatedSizes;
        }

        private void applyMoteTexture()
        {
            // The first call always loads, because loadedMoteTexturePath starts as null and the
            // default path is not null.
            if (moteMaterial == null || loadedMoteTexturePath == settings.moteTexturePath) return;
            loadedMoteTexturePath = settings.moteTexturePath;
            Texture2D moteTexture = null;
            if (!string.IsNullOrEmpty(loadedMoteTexturePath) && GameDatabase.Instance != null) {
                moteTexture = GameDatabase.Instance.GetTexture(loadedMoteTexturePath, false);
            }
            if (moteTexture == null && !string.IsNullOrEmpty(loadedMoteTexturePath)) {
                Debug.LogWarning("[Blueshift:RALNELORGravioliumBeam] Mote texture not found: " + loadedMoteTexturePath + ". Using an untextured mote.");
            }
            // Falls back to Unity's white texture so that motes are drawn untextured when the
            // lookup fails or the path is empty.
            moteMaterial.mainTexture = moteTexture != null ? moteTexture : Texture2D.whiteTexture;
            // The shader's tint is set to white when it has one, so only the per-renderer colours
            // tint the motes.
            if (moteMaterial.HasProperty("_TintColor")) moteMaterial.SetColor("_TintColor", Color.white);
        }

        private void initializeMotes()
        {
            if (moteRenderers == null) return;
            for (int index = 0; index < moteRenderers.Length; index++) {
                // Start positions step 0.618034 per index and wrap. Index 0 starts near 0.618,
                // index 1 at 1.236 → 0.236, and index 2 at 1.854 → 0.854, each shifted by at most
                // ±0.04 of jitter.
                float evenStart = (index + 1) * 0.618034f;
                float jitter = (pseudoRandom(index, 8.3f) - 0.5f) * 0.08f;
                moteProgress[index] = Mathf.Repeat(evenStart + jitter, 1f);
                // The speed factor lies in [1-v, 1+v]. Motes start hidden, and updateMotes enables
                // the ones in use.
                moteSpeedScales[index] = Mathf.Lerp(1f - settings.moteSpeedVariation, 1f + settings.moteSpeedVariation, pseudoRandom(index, 12.1f));
                moteRenderers[index].enabled = false;
            }
        }

        private void updateBeam()
        {
            // Offsets are local to each transform, so the beam follows both parts as they move and
            // rotate.
            Vector3 sourcePoint = sourceTransform.TransformPoint(sourceLocalOffset);
            Vector3 targetPoint = targetTransform.TransformPoint(targetLocalOffset);
            Vector3 beamDelta = targetPoint - sourcePoint;
            float beamLength = beamDelta.magnitude;
            // Coincident endpoints leave no direction for the beam, so everything is hidden for
            // this frame.
            if (beamLength <= Mathf.Epsilon)
            {
                plasmaRenderer.enabled = false;
                currentRenderer.enabled = false;
                setMoteRenderersEnabled(0);
                return;
            }

            plasmaRenderer.enabled = true;
            currentRenderer.enabled = true;
            Vector3 beamDirection = beamDelta / beamLength;
            // The sideways axis is at right angles to both the beam and the flight camera's view
            // direction, so the primary wave bends across the screen. World up is used when there
            // is no camera.
            Vector3 cameraPlaneDirection = FlightCamera.fetch != null && FlightCamera.fetch.mainCamera != null ? FlightCamera.fetch.mainCamera.transform.forward : Vector3.up;
            Vector3 waveRight = Vector3.Cross(beamDirection, cameraPlaneDirection);
            // When the beam is almost parallel to the chosen axis, the cross product nearly
            // vanishes, so world up and then world right are tried instead; no direction can be
            // parallel to both.
            if (waveRight.sqrMagnitude <= 0.0001f) waveRight = Vector3.Cross(beamDirection, Vector3.up);
            if (waveRight.sqrMagnitude <= 0.0001f) waveRight = Vector3.Cross(beamDirection, Vector3.right);
            waveRight.Normalize();
            // waveUp completes a right-angled frame with the beam and waveRight, and the secondary
            // wave and the mote orbits use it.
            Vector3 waveUp = Vector3.Cross(beamDirection, waveRight).normalized;

            float animationTime = Time.time - animationStartTime;
            const float twoPi = Mathf.PI * 2f;
            int finalPointIndex = settings.pointCount - 1;
            for (int index = 0; index < settings.pointCount; index++)
            {
                // progress runs from 0 to 1 across the vertices; with 25 points, index 12 gives
                // 0.5, the midpoint.
                float progress = index / (float)finalPointIndex;
                Vector3 waveOffset = getWaveOffset(progress, waveRight, waveUp, animationTime, twoPi);
                Vector3 basePoint = Vector3.Lerp(sourcePoint, targetPoint, progress);

                currentPoints[index] = basePoint + waveOffset;

                // The plasma follows the same wave at a reduced amplitude.
                plasmaPoints[index] = basePoint + waveOffset * 0.35f;
            }

            plasmaRenderer.SetPositions(plasmaPoints);
            currentRenderer.SetPositions(currentPoints);
            updateMotes(sourcePoint, targetPoint, beamLength, waveRight, waveUp, animationTime, twoPi);
        }

        private Vector3 getWaveOffset(float progress, Vector3 waveRight, Vector3 waveUp, float animationTime, float twoPi)
        {
            // sin(progress·π) is 0 at both ends and 1 in the middle, which pins the lines to their
            // endpoints; for example, progress 0.25 scales the wave by about 0.707.
            float endpointDamping = Mathf.Sin(progress * Mathf.PI);
            // The primary wave subtracts time and the secondary adds it, so with positive speeds
            // they travel in opposite directions. The primary displaces along waveRight and the
            // secondary along waveUp.
            float primaryWave = Mathf.Sin(progress * settings.waveCycles * twoPi - animationTime * settings.waveSpeed) * settings.waveAmplitude;
            float secondaryWave = Mathf.Sin(progress * settings.secondaryWaveCycles * twoPi + animationTime * settings.secondaryWaveSpeed) * settings.secondaryWaveAmplitude;
            return endpointDamping * (waveRight * primaryWave + waveUp * secondaryWave);
        }

        private void updateMotes(Vector3 source, Vector3 target, float beamLength, Vector3 waveRight, Vector3 waveUp, float animationTime, float twoPi)
        {
            // Any disabling setting, including zero density or zero travel speed, hides every
            // mote.
            if (!settings.motesEnabled || settings.maxMotes <= 0 || settings.moteDensity <= 0f || settings.moteTravelSpeed <= 0f || moteRenderers == null) {
                setMoteRenderersEnabled(0);
                return;
            }

            // The count is beam length times density, rounded up and held between 1 and the
            // smaller of maxMotes and the renderer count. For example, a 5-unit beam at density
            // 1.1 gives ceil(5.5) = 6, within the default cap of 8.
            int desiredMoteCount = Mathf.Clamp(Mathf.CeilToInt(beamLength * settings.moteDensity), 1, Mathf.Min(settings.maxMotes, moteRenderers.Length));
            // Play resets lastMoteUpdateTime, so motes do not jump on the first frame.
            float deltaTime = Mathf.Max(0f, Time.time - lastMoteUpdateTime);
            lastMoteUpdateTime = Time.time;

            for (int index = 0; index < desiredMoteCount; index++) {
                // The mote count scales with beam length up to the cap; each mote's extent is a fixed world-space length.
                moteProgress[index] = Mathf.Repeat(moteProgress[index] + deltaTime * settings.moteTravelSpeed * moteSpeedScales[index] / beamLength, 1f);
                float progress = moteProgress[index];
                float moteLengthProgress = moteSizes[index] / beamLength;
                // The tail sits the mote's size in world units behind the head, clamped at the
                // source, so a mote that just wrapped stays short until it clears the start.
                float tailProgress = Mathf.Max(0f, progress - moteLengthProgress);
                // Head and tail add the mote's orbit to the lines' own wave offset, so each mote
                // follows the wave while circling it.
                Vector3 head = Vector3.Lerp(source, target, progress) + getMoteOffset(progress, index, waveRight, waveUp, animationTime, twoPi);
                Vector3 tail = Vector3.Lerp(source, target, tailProgress) + getMoteOffset(tailProgress, index, waveRight, waveUp, animationTime, twoPi);
                LineRenderer moteRenderer = moteRenderers[index];
                moteRenderer.enabled = true;
                moteRenderer.SetPosition(0, tail);
                moteRenderer.SetPosition(1, head);
            }

            // Motes from desiredMoteCount upward are hidden, including those dropped when the beam
            // gets shorter.
            setMoteRenderersEnabled(desiredMoteCount);
        }

        private Vector3 getMoteOffset(float progress, int moteIndex, Vector3 waveRight, Vector3 waveUp, float animationTime, float twoPi)
        {
            Vector3 lineOffset = getWaveOffset(progress, waveRight, waveUp, animationTime, twoPi);
            float endpointDamping = Mathf.Sin(progress * Mathf.PI);
            // A fixed per-mote phase keeps the motes from orbiting in step.
            float randomPhase = pseudoRandom(moteIndex, 20.3f) * twoPi;
            float orbitAngle = progress * settings.moteOrbitCycles * twoPi + animationTime * settings.moteOrbitSpeed + randomPhase;
            // The orbit circles the wave in the waveRight/waveUp plane with radius
            // moteOrbitRadius. It is damped by the same sin(progress·π) as the wave, so motes
            // close in on the endpoints.
            Vector3 orbitOffset = (waveRight * Mathf.Cos(orbitAngle) + waveUp * Mathf.Sin(orbitAngle)) * settings.moteOrbitRadius * endpointDamping;
            return lineOffset + orbitOffset;
        }

        /// <summary>
        /// This only disables renderers: those below enabledCount are left as they are, and passing
        /// 0 hides them all.
        /// </summary>
        private void setMoteRenderersEnabled(int enabledCount)
        {
            if (moteRenderers == null) return;
            for (int index = enabledCount; index < moteRenderers.Length; index++) moteRenderers[index].enabled = false;
        }

        /// <summary>
        /// Returns a repeatable value in [0,1), the fractional part of a scaled sine of the index
        /// and seed, so the same index and seed always give the same number.
        /// </summary>
        private static float pseudoRandom(int index, float seed)
        {
            float value = Mathf.Sin((index + 1) * 12.9898f + seed) * 43758.5453f;
            return value - Mathf.Floor(value);
        }
    }
}
