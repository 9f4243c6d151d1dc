/*
 * Draws no vertices at all, yet as a Graphic it still takes UI raycasts.
 */
using UnityEngine;

public class Empty4Raycast : UnityEngine.UI.MaskableGraphic
{
    protected Empty4Raycast()
    {
        useLegacyMeshGeneration = false;
    }

    protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh)
    {
        vh.Clear();
    }
}
