/*
 * Mirrors a UI Graphic's mesh across the centre of its RectTransform, horizontally, vertically or
 * both, and declares an empty UIHighlight behaviour. Setting either flag, or editing in the
 * inspector, marks the Graphic's vertices dirty. The UI system then rebuilds the mesh and calls
 * ModifyMesh, which reads the vertex stream, mirrors each position and writes it back as
 * triangles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Graphic))]
    [DisallowMultipleComponent]
    [AddComponentMenu("UI/Flippable")]
    public class UIFlippable : MonoBehaviour, IMeshModifier
    {
        [SerializeField] private bool m_Horizontal = false;
        [SerializeField] private bool m_Veritical = false;
        public bool horizontal
        {
            get { return m_Horizontal; }
            set
            {
                m_Horizontal = value;
                GetComponent<Graphic>().SetVerticesDirty();
            }
        }
        public bool vertical
        {
            get { return m_Veritical; }
            set
            {
                m_Veritical = value;
                GetComponent<Graphic>().SetVerticesDirty();
            }
        }

        protected void OnValidate()
        {
            GetComponent<Graphic>().SetVerticesDirty();
        }

        public void ModifyVertices(List<UIVertex> verts)
        {
            RectTransform rt = this.transform as RectTransform;
            for (int i = 0; i < verts.Count; i++)
            {
                var uiVertex = verts[i];
                // Each flipped coordinate is reflected about the rect centre: with centre x 10, a
                // vertex at x 30 becomes 30 + (10 - 30) * 2 = -10.
                uiVertex.position = new Vector3(m_Horizontal ? (uiVertex.position.x + (rt.rect.center.x - uiVertex.position.x) * 2) : uiVertex.position.x, m_Veritical ? (uiVertex.position.y + (rt.rect.center.y - uiVertex.position.y) * 2) : uiVertex.position.y, uiVertex.position.z);
                verts[i] = uiVertex;
            }
        }

        /// <summary>
        /// This Mesh overload does nothing; all flipping happens in the VertexHelper overload.
        /// </summary>
        public void ModifyMesh(Mesh mesh)
        {
        }

        public void ModifyMesh(VertexHelper verts)
        {
            List<UIVertex> vertexList = new List<UIVertex>();
            verts.GetUIVertexStream(vertexList);

            ModifyVertices(vertexList);

            // GetUIVertexStream returns vertices already expanded to three per triangle, so the
            // helper is cleared and refilled as a triangle stream.
            verts.Clear();
            verts.AddUIVertexTriangleStream(vertexList);
        }
    }
}
public class UIHighlight : MonoBehaviour
{
    public UIHighlight ()
	{
	}
}
