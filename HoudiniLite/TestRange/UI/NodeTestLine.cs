/*
 * An empty component that adds no fields or behaviour.
 */
using Flee.PublicTypes;
using HoudiniLite;
using NodeEditorFramework;
using RapidGUI;
using UnityEngine;

public class NodeTestLine : MonoBehaviour
{
}
