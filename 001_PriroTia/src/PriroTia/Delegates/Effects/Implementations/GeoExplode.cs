/*
 * While active, repeatedly spawns a ring of currency-like objects around the hero and throws them
 * upward as a visual effect; nothing here changes PlayerData.geo. Start caches the hero and marks
 * the effect applied, and Tick limits bursts to one every half second using Unity's game clock.
 * Each burst clones the first object found that looks like a geo object or, failing that, builds a
 * small yellow cube. Every spawned piece gets a 2D physics impulse and is destroyed by Unity ten
 * seconds later. Stop clears the applied flag, so later ticks report the effect finished.
 */
using System;
using System.Linq;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using UnityEngine;
using PriroTia.Utilities;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("geo_explode", 10f, true)]
    public class GeoExplode : Effect
    {
        private HeroController? heroController;
        private bool wasApplied = false;
        /// <summary>
        /// Starts at 0, so the first Tick whose Time.time is at least 0.5 spawns a burst straight
        /// away.
        /// </summary>
        private float lastExplosionTime = 0f;
        private const float EXPLOSION_INTERVAL = 0.5f; // 500ms between explosions

        public GeoExplode(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                heroController = HeroController.instance;
                if (heroController == null)
                    return EffectResponse.Retry(request.ID);

                wasApplied = true;

                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>made your</color> <color=#FFD93D>geo explode</color>!", "");
                PriroTiaMod.LogDebug("Geo Explode effect started!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Geo Explode Error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }

        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                // Once Stop has run, or when Start never found a hero, ticks end the effect.
                if (!wasApplied || heroController == null)
                {
                    return EffectResponse.Finished(request.ID);
                }

                // Check if enough time has passed since last explosion
                float currentTime = Time.time;
                // Example: a burst at 10.0 blocks the ticks at 10.2 and 10.4, and the next burst
                // comes on the first tick at or after 10.5. lastExplosionTime then takes that
                // tick's time rather than 10.5, so bursts follow frame timing.
                if (currentTime - lastExplosionTime >= EXPLOSION_INTERVAL)
                {
                    CreateGeoExplosion();
                    lastExplosionTime = currentTime;
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"GeoExplode Tick Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }

        private void CreateGeoExplosion()
        {
            try
            {
                // The hero's current position is read on every burst, so the ring follows the hero
                // as it moves.
                Vector3 heroPosition = heroController!.transform.position;

                // Unity's integer Range excludes the upper bound, so this yields 8 to 14 pieces.
                int geoCount = UnityEngine.Random.Range(8, 15); // 8-14 geo pieces per explosion
                float explosionRadius = 2.0f;
                
                for (int i = 0; i < geoCount; i++)
                {
                    // Create explosion pattern around hero's current position
                    float angle = (360f / geoCount) * i * Mathf.Deg2Rad;
                    // The angles are evenly spaced, so the ring is fixed for a given count: with 8
                    // pieces they sit every 45 degrees on a circle of radius 2 in the XY plane.
                    // Only the count and the later push are random.
                    Vector3 randomOffset = new Vector3(
                        Mathf.Cos(angle) * explosionRadius,
                        Mathf.Sin(angle) * explosionRadius,
                        0f
                    );
                    
                    Vector3 spawnPosition = heroPosition + randomOffset;
                    CreateGeoAtPosition(spawnPosition);
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Geo explosion creation error: {ex}");
            }
        }

        private void CreateGeoAtPosition(Vector3 position)
        {
            try
            {
                // The search runs again for every piece, so each piece costs a scan of all loaded
                // objects.
                GameObject? geoPrefab = FindGeoPrefab();
                if (geoPrefab != null)
                {
                    // The found object is cloned as it is, with whatever components it already
                    // has.
                    GameObject geoPiece = UnityEngine.Object.Instantiate(geoPrefab, position, Quaternion.identity);
                    
                    var rb = geoPiece.GetComponent<Rigidbody2D>();
                    // A body is added only when the clone lacks one, so the impulse below always
                    // has a Rigidbody2D to act on.
                    if (rb == null)
                    {
                        rb = geoPiece.AddComponent<Rigidbody2D>();
                    }
                    
                    // The x push lies between -5 and 5 and the y push between 3 and 8, so every
                    // piece is thrown upward and to a random side.
                    Vector2 randomForce = new Vector2(
                        UnityEngine.Random.Range(-5f, 5f),
                        UnityEngine.Random.Range(3f, 8f)
                    );
                    rb.AddForce(randomForce, ForceMode2D.Impulse);
                    
                    // Pieces outlive the effect and are removed by this 10-second timer, not by
                    // Stop.
                    UnityEngine.Object.Destroy(geoPiece, 10f);
                }
                else
                {
                    CreateSimpleGeo(position);
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Geo creation error: {ex}");
            }
        }

        private GameObject? FindGeoPrefab()
        {
            try
            {
                // FindObjectsOfType returns only active loaded objects; the first one whose name
                // contains both geo and prefab, ignoring case, is used.
                GameObject[] allObjects = UnityEngine.Object.FindObjectsOfType<GameObject>();
                foreach (var obj in allObjects)
                {
                    if (obj.name.ToLower().Contains("geo") && obj.name.ToLower().Contains("prefab"))
                    {
                        return obj;
                    }
                }

                // The second pass takes the object of the first MonoBehaviour whose type name
                // contains geo; the method returns null when neither pass matches or the search
                // throws.
                MonoBehaviour[] monoBehaviours = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
                foreach (var mb in monoBehaviours)
                {
                    if (mb.GetType().Name.ToLower().Contains("geo"))
                    {
                        return mb.gameObject;
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        private void CreateSimpleGeo(Vector3 position)
        {
            try
            {
                // The fallback cube is scaled to 0.3 and tinted yellow, then gets the same upward
                // push and ten-second lifetime as a cloned piece.
                GameObject geoPiece = GameObject.CreatePrimitive(PrimitiveType.Cube);
                geoPiece.name = "ExplodedGeo";
                geoPiece.transform.position = position;
                
                geoPiece.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                
                var renderer = geoPiece.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.material.color = Color.yellow;
                }
                
                var rb = geoPiece.AddComponent<Rigidbody2D>();
                Vector2 randomForce = new Vector2(
                    UnityEngine.Random.Range(-5f, 5f),
                    UnityEngine.Random.Range(3f, 8f)
                );
                rb.AddForce(randomForce, ForceMode2D.Impulse);
                
                UnityEngine.Object.Destroy(geoPiece, 10f);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Simple geo creation error: {ex}");
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                if (wasApplied)
                {
                    // Later Ticks see false and return Finished.
                    wasApplied = false;
                }
                
                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FFD93D>Geo explosion</color> <color=#FFFFFF>was</color> <color=#32CD32>stopped</color>!", "");
                PriroTiaMod.LogDebug("Geo Explode effect ended");
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Geo Explode Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }
    }
} 
