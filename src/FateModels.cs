/*
 * Shows one diorama model per product. The products, fateModels and fateCameras lists line up by
 * index. Show switches the visible model and moves the camera to the matching pose, and
 * DisplayEffect triggers an effect on the current model.
 */
using System.Collections.Generic;
using UnityEngine;

public class FateModels : MonoBehaviour
{
    public GameObject[] fateModels;
    public GameObject[] fateCameras;
    public List<string> products;
    public DioramaCamera dioramaCamera;

    private GameObject currentModel;

    private void Awake()
    {
        for (int i = 0; i < fateModels.Length; ++i)
        {
            fateModels[i].SetActive(false);
        }
    }

    public void Show(string item)
    {
        if (currentModel)
        {
            currentModel.SetActive(false);
        }
        // The product's position in products picks both the model and the camera marker.
        int index = products.IndexOf(item);
        Transform camTr = fateCameras[index].transform;
        currentModel = fateModels[index];
        currentModel.SetActive(true);
        dioramaCamera.SetPositionRotation(camTr.transform.position, camTr.transform.localRotation);
    }

    public void DisplayEffect()
    {
        if (currentModel)
        {
            // Passing true also finds components on inactive children.
            InactiveDelayed display = currentModel.GetComponentInChildren<InactiveDelayed>(true);
            if (display)
            {
                display.Activate();
            }
        }
    }
}
