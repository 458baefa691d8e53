/*
 * Data-free PropertyAttribute marker to place on serialized fields in Unity.
 */
using UnityEngine;

public class ShowOnlyAttribute : PropertyAttribute
{
    public ShowOnlyAttribute() { }
}
