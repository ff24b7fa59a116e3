/*
 * Bundles per-setting prefabs, materials, fog, skybox and water values as plain data, which a
 * MonoBehaviour holds as a serialized list with no behavior of its own.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marked serializable so Unity can store and edit these entries as elements of the items list on
/// the component.
/// </summary>
[System.Serializable]
public class SettingItem
{
    public Setting setting;
    public List<GameObject> itemsPrefabs;
    public List<GameObject> decorationsPrefabs;
    public List<GameObject> cloudsPrefabs;
    public List<GameObject> sideDecorationsPrefabs;
    public GameObject floorPrefab;
    public GameObject transitionPrefab;
    public GameObject levelEndPrefab;
    public GameObject prizePrefab;
    public Vector3 prizePosition;
    public Color fogColor;
    public float fogDensity;
    public Material obstaclesShadowMaterial;
    public Material obstaclesMaterial;
    public Color shadowTintColor;
    public Color obstaclesTintColor;
    public Material skyboxMaterial;
    public Vector3 waterPosition;
    public Vector3 waterScale;
    public float waterWaveScale;
    public bool waterEnabled;
}

public class SettingManager : MonoBehaviour
{
    public List<SettingItem> items;
}
