/*
 * Assigns textures from Resources to configured materials at Awake, choosing high- or
 * low-resolution paths for the device. A material is filled only while it has no main texture, so
 * one already set elsewhere is left alone. A separate alpha texture is loaded only when the shader
 * has an _AlphaTex property.
 */
using UnityEngine;


public class TextureQualityLoader : MonoBehaviour
{
    [System.Serializable]
    public class MaterialData
    {
        public Material material;
        public string pathHiResAndroid_alpha;
        public string pathHiResAndroid_no_alpha;
        public string pathLowResAndroid_alpha;
        public string pathLowResAndroid_no_alpha;
    }

    public MaterialData[] materialData;

    public bool isEnabled = true;
    public bool clearOnDestroy = true;

    void Awake()
    {
        // If HD, use regular texture, otherwise lower quality texture
        if (!isEnabled)
        {
            return;
        }

        bool useHighResolution = false;

        // High resolution needs an HD screen or a longer side above 960 pixels, and also needs
        // IsLoMemory(512) to report false. For example, a 1280x720 screen qualifies unless that
        // memory check reports true.
        if (ParkingGame.Util.IsScreenHD() || Mathf.Max(Screen.width, Screen.height) > 960)
        {
            if (!ParkingGame.Util.IsLoMemory(512))
            {
                useHighResolution = true;
            }
        }

        for (int i = 0; i < materialData.Length; i++)
        {
            // Resources.Load returns null for a path it cannot find. That leaves mainTexture
            // empty, so a later Awake tries again.
            if (materialData[i] != null && materialData[i].material.mainTexture == null)
            {
                if (useHighResolution)
                {
                    materialData[i].material.mainTexture = Resources.Load(materialData[i].pathHiResAndroid_no_alpha, typeof(Texture2D)) as Texture2D;
                    if (materialData[i].material.HasProperty("_AlphaTex"))
                    {
                        materialData[i].material.SetTexture("_AlphaTex", Resources.Load(materialData[i].pathHiResAndroid_alpha, typeof(Texture2D)) as Texture2D);
                    }
                }
                else
                {
                    materialData[i].material.mainTexture = Resources.Load(materialData[i].pathLowResAndroid_no_alpha, typeof(Texture2D)) as Texture2D;
                    if (materialData[i].material.HasProperty("_AlphaTex"))
                    {
                        materialData[i].material.SetTexture("_AlphaTex", Resources.Load(materialData[i].pathLowResAndroid_alpha, typeof(Texture2D)) as Texture2D);
                    }
                }
            }
        }
    }
}
