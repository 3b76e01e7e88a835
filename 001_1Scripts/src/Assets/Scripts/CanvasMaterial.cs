/*
 * On Awake, gives the CanvasRenderer on this object the material and texture set in the Inspector.
 * That renderer must already exist.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class CanvasMaterial : MonoBehaviour
{
    CanvasRenderer canvasRenderer;
    [SerializeField]
    Material canvasMaterial;
    [SerializeField]
    Texture testTexture;
    private void Awake()
    {
        canvasRenderer = GetComponent<CanvasRenderer>();
        canvasRenderer.SetMaterial(canvasMaterial, testTexture);
    }
}
