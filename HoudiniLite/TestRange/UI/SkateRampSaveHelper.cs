using System.IO;
using UnityEngine;

/// <summary>
/// Class to save/load skate ramps easily
/// </summary>
public static class SkateRampSaveHelper
{
    // Wrapper to make it into normal json, simple array didn't work for json
    [System.Serializable]
    private struct RampArrayWrapper
    {
        [SerializeField]
        public RampSaveData[] RampArray;
    }

    // Format a ramp will be saved as
    [System.Serializable]
    private struct RampSaveData
    {
        [SerializeField]
        public string name;

        [SerializeField]
        public Vector3 Pos;

        [SerializeField]
        public Vector3 Rotation;

        [SerializeField]
        public Vector3 Scale;

        [SerializeField]
        public string ProcObj;

        [SerializeField]
        public string RampEditor;
    }

    /// <summary>
    /// Each ramp is stored as its transform plus JSON of its ProceduralObject and SkateRampEditor,
    /// nested as strings inside the outer JSON.
    /// </summary>
    public static void SaveSkateRamps(GameObject[] ramps, string savePath)
    {
        RampArrayWrapper wrapper = new RampArrayWrapper();
        wrapper.RampArray = new RampSaveData[ramps.Length];

        for (int i = 0; i < ramps.Length; ++i)
        {
            RampSaveData currentRamp = new RampSaveData();
            currentRamp.name = ramps[i].name;
            currentRamp.Pos = ramps[i].transform.localPosition;
            currentRamp.Rotation = ramps[i].transform.localRotation.eulerAngles;
            currentRamp.Scale = ramps[i].transform.localScale;
            currentRamp.ProcObj = JsonUtility.ToJson(ramps[i].GetComponent<HoudiniLite.ProceduralObject>(), true);
            currentRamp.RampEditor = JsonUtility.ToJson(ramps[i].GetComponent<SkateRampEditor>(), true);
            wrapper.RampArray[i] = currentRamp;
        }

        // Save as json
        string writeData = JsonUtility.ToJson(wrapper, true);
        // Creates the Saves folder on the first save and does nothing if it already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(savePath));
        using (BinaryWriter bw = new BinaryWriter(File.Open(savePath, FileMode.OpenOrCreate)))
        {
            // BinaryWriter.Write(string) writes a length prefix before the UTF-8 text, so the file
            // is not plain JSON. It must be read back with ReadString, as LoadSkateRamps does.
            bw.Write(writeData);
        }
    }

    /// <summary>
    /// Function to load in skate ramps
    /// </summary>
    /// <param name="loadPath"></param>
    public static void LoadSkateRamps(GameObject baseRampPrefab, string loadPath)
    {
        string readData = "";

        // Actual byte writing and save name for now
        using (BinaryReader br = new BinaryReader(File.OpenRead(loadPath)))
        {
            readData = br.ReadString();
        }

        RampArrayWrapper wrapper = JsonUtility.FromJson<RampArrayWrapper>(readData);
        for (int i = 0; i < wrapper.RampArray.Length; ++i)
        {
            RampSaveData currRamp = wrapper.RampArray[i];

            // Every ramp is built from the one base prefab. What makes it a particular ramp is the
            // component data overwritten below, not the prefab it was first made from.
            GameObject ramp = Object.Instantiate(baseRampPrefab);
            ramp.name = currRamp.name;
            ramp.transform.position = currRamp.Pos;
            ramp.transform.rotation = Quaternion.Euler(currRamp.Rotation);
            ramp.transform.localScale = currRamp.Scale;
            
            // Would prefer to copy components instead of using JsonUtility but whatever
            JsonUtility.FromJsonOverwrite(currRamp.ProcObj, ramp.GetComponent<HoudiniLite.ProceduralObject>());
            // FromJsonOverwrite fills fields on existing components, so the base prefab must carry
            // both a ProceduralObject and a SkateRampEditor.
            JsonUtility.FromJsonOverwrite(currRamp.RampEditor, ramp.GetComponent<SkateRampEditor>());

            // Manually calls validate to make sure everything works
            ramp.GetComponent<HoudiniLite.ProceduralObject>().ValidateMesh();
        }
    }

    /// <summary>
    /// Quick validation that file is set
    /// </summary>
    /// <returns></returns>
    public static bool FileIsRamp(string path)
    {
        // Only checks that the file exists. Its contents are not parsed until LoadSkateRamps runs.
        return File.Exists(path);
    }
}
