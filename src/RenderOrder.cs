/*
 * Keeps a renderer's sorting layer and order in serialized fields so they can be edited in the
 * Inspector and pushed to the renderer. The properties read the renderer directly and write both
 * the field and the renderer. Reset copies the renderer's current values into the fields, and
 * OnValidate applies the fields back.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[ExecuteAlways]
public class RenderOrder : MonoBehaviour {
    [SerializeField, SortingLayer]
    private string _sortingLayer;
    [SerializeField]
    private int _orderInLayer;

    public string sortingLayer {
        get {
            return GetComponent<Renderer>().sortingLayerName;
        }
        set {
            _sortingLayer = value;
            GetComponent<Renderer>().sortingLayerName = value;
        }
    }

    public int orderInLayer {
        get {
            return GetComponent<Renderer>().sortingOrder;
        }
        set {
            _orderInLayer = value;
            GetComponent<Renderer>().sortingOrder = value;
        }
    }

    private void Reset() {
        _sortingLayer = sortingLayer;
        _orderInLayer = orderInLayer;
    }

    private void OnValidate() {
        sortingLayer = _sortingLayer;
        orderInLayer = _orderInLayer;
    }
}
