using System.IO;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public struct AudioClipReference
{
    public string guid;
    public string resourcePath;

    public ResourceRequest LoadAsync()
    {
        if (!string.IsNullOrEmpty(resourcePath))
        {
            return Resources.LoadAsync(resourcePath);
        }
        return null;

    }

#if UNITY_EDITOR
    [CustomPropertyDrawer(typeof(AudioClipReference))]
    public class AudioClipReferenceDrawer : PropertyDrawer
    {
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {

            return EditorGUIUtility.singleLineHeight;
        }

        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            EditorGUI.BeginChangeCheck();
            AudioClip obj = EditorGUI.ObjectField(position, label, AssetDatabase.LoadAssetAtPath<AudioClip>(AssetDatabase.GUIDToAssetPath(property.FindPropertyRelative(nameof(guid)).stringValue)), typeof(AudioClip), true) as AudioClip;
            if (EditorGUI.EndChangeCheck())
            {
                string assetPath = obj != null ? AssetDatabase.GetAssetPath(obj) : null;
                property.FindPropertyRelative(nameof(guid)).stringValue = obj != null ? AssetDatabase.AssetPathToGUID(assetPath) : null;
                property.FindPropertyRelative(nameof(resourcePath)).stringValue = obj != null ? ToResourcePath(assetPath) : null;
            }
        }

        static string ToResourcePath(string assetPath)
        {
            string extension = Path.GetExtension(assetPath);
            string path = null;
            int i = assetPath.IndexOf("Resources/");
            if (i>=0)
            {
                path = assetPath[(i + "Resources/".Length)..];
                if (!string.IsNullOrEmpty(extension))
                {
                    path = path[..^extension.Length];
                }
            }
            return path;
        }
    }
#endif
}
