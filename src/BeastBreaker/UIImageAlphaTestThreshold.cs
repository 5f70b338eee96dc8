/*
 * Sets the sibling Image's alphaHitTestMinimumThreshold on Awake, so raycasts ignore pixels whose
 * alpha falls below the inspector threshold (0 to 1, default 0.5).
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BeastBreaker.AssetManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;
using UnityAsync;
namespace BeastBreaker
{
    public class UIImageAlphaTestThreshold : MonoBehaviour
    {
        [SerializeField, Range(0,1)]
        private float threshold = 0.5f;
        
        private void Awake()
        {
            GetComponent<Image>().alphaHitTestMinimumThreshold = threshold;
        }
    }
}
