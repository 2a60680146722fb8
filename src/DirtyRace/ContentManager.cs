/*
 * Keeps scene content and terrains in step with game mode, quality level and camera distance.
 * ContentVisibility2 components register here and go into one of two lists depending on whether
 * they have a distance limit. A GameModeChanged event re-evaluates every registered object,
 * QualityChanged reapplies terrain draw settings from the TerrainProfile on the same object, and
 * each frame a distance-limited object is re-evaluated once the camera crosses its limit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    [RequireComponent(typeof(TerrainProfile))]
    public class ContentManager : MonoBehaviour {
        private TerrainProfile terrainProfile;

        /// <summary>
        /// Every Terrain that Resources can find, inactive ones included, gathered once in Awake.
        /// </summary>
        private Terrain[] terrains;

        /// <summary>
        /// Objects with minimumDistance -1, re-evaluated only on game events.
        /// </summary>
        private List<ContentVisibility2> objects = new List<ContentVisibility2>();

        /// <summary>
        /// Objects with a distance limit, also tested against the camera every frame.
        /// </summary>
        private List<ContentVisibility2> distanceBasedObjects = new List<ContentVisibility2>();

        void Awake() {
            terrainProfile = GetComponent<TerrainProfile>();
            terrains = Resources.FindObjectsOfTypeAll<Terrain>();
            UpdateTerrainSettings();
        }

        void OnEnable() {
            GM.OnGameEvent += ProcessGameEvent;
        }

        void OnDisable() {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        void Update() {
            // Skips the frame when no camera is active or nothing is distance-limited.
            if (CameraManager.Instance.ActiveCamera == null || distanceBasedObjects.Count == 0) {
                return;
            }

            Vector3 position = CameraManager.Instance.ActiveCamera.transform.position;

            foreach (ContentVisibility2 cv in distanceBasedObjects) {
                // Only objects whose in-range state changed since their last Set are re-evaluated;
                // e.g. limit 50 gives 2500, so an object marked in range at squared distance 2600
                // is Set again.
                if (cv.distanceIsGood != (Vector3.SqrMagnitude(position - cv.transform.position) < cv.minimumDistanceSqr)) {
                    GameController.Mode mode = GM.Instance.gameController.ActiveMode;
                    QualityType quality = (QualityType)QualitySettings.GetQualityLevel();
                    cv.Set(mode, quality);
                }
            }
        }

        void UpdateTerrainSettings() {
            if (terrainProfile == null) {
                return;
            }

            QualityType quality = (QualityType)QualitySettings.GetQualityLevel();
            // The initial 800 is replaced in every branch of the switch.
            float basemapDistance = 800f;
            TreeParams treeParams;

            // The quality level is cast to QualityType; any level without its own case uses the
            // simple profile.
            switch (quality) {
                case QualityType.FASTEST: {
                    basemapDistance = terrainProfile.fastestBMD;
                    treeParams = terrainProfile.fastest;
                    break;
                }
                case QualityType.FAST: {
                    basemapDistance = terrainProfile.fastBMD;
                    treeParams = terrainProfile.fast;
                    break;
                }
                case QualityType.GOOD: {
                    basemapDistance = terrainProfile.goodBMD;
                    treeParams = terrainProfile.good;
                    break;
                }
                case QualityType.BEAUTIFUL: {
                    basemapDistance = terrainProfile.beautifulBMD;
                    treeParams = terrainProfile.beautyful;
                    break;
                }
                case QualityType.FANTASTIC: {
                    basemapDistance = terrainProfile.fantasticBMD;
                    treeParams = terrainProfile.fantastic;
                    break;
                }
                default: {
                    basemapDistance = terrainProfile.simpleBMD;
                    treeParams = terrainProfile.simple;
                    break;
                }

            }

            // The same settings go to every terrain found in Awake.
            foreach (Terrain t in terrains) {
                t.basemapDistance = basemapDistance;
                t.treeDistance = treeParams.treeDistance;
                t.treeBillboardDistance = treeParams.billboardStart;
                t.treeCrossFadeLength = treeParams.fadeLength;
                t.treeMaximumFullLODCount = treeParams.maxTreeMeshes;
            }
        }

        /// <summary>
        /// minimumDistance must not change after registration, because Unregister picks the list by
        /// the same test.
        /// </summary>
        public void Register(ContentVisibility2 obj) {
            if (obj.minimumDistance == -1f) {
                objects.Add(obj);
            } else {
                distanceBasedObjects.Add(obj);
            }
        }

        /// <summary>
        /// Removing an object that is not listed does nothing.
        /// </summary>
        public void Unregister(ContentVisibility2 obj) {
            if (obj.minimumDistance == -1f) {
                if (objects.Contains(obj)) {
                    objects.Remove(obj);
                }
            } else {
                if (distanceBasedObjects.Contains(obj)) {
                    distanceBasedObjects.Remove(obj);
                }
            }
        }

        /// <summary>
        /// Mode and quality are read once and applied to every registered object.
        /// </summary>
        public void ProcessGameEvent(string eventName, string data) {
            if (eventName == "GameModeChanged") {
                GameController.Mode mode = GM.Instance.gameController.ActiveMode;
                QualityType quality = (QualityType)QualitySettings.GetQualityLevel();

                foreach (ContentVisibility2 cv in objects) {
                    cv.Set(mode, quality);
                }

                foreach (ContentVisibility2 cv in distanceBasedObjects) {
                    cv.Set(mode, quality);
                }
            } else if (eventName == "QualityChanged") {
                UpdateTerrainSettings();
            }
        }
    }
}
