/*
 * Sets this Light's shadows each frame from its distance to the main camera. Below distLOD0 it
 * uses hard high-resolution shadows, below distLOD1 hard low-resolution shadows, and below
 * distLOD2 no shadows. Beyond that the light is off. The checks run in order, so the thresholds
 * should ascend.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightLOD : MonoBehaviour
{
    public float distLOD0;
    public float distLOD1;
    public float distLOD2;

    Transform t;
    Transform cam;

    void Awake()
    {
        t = transform;
        if(Camera.main == null) return;
        cam = Camera.main.transform;
    }

	void LateUpdate() 
    {
        if(Camera.main == null) return;
        // The camera is fetched here if no main camera existed at Awake.
        if(cam == null) cam = Camera.main.transform;
        var dist = Vector3.Distance(t.position, cam.position);
        var light = GetComponent<Light>();
        // Turning the light on each frame lets a light switched off at long range return once the
        // camera comes closer.
        light.enabled = true;
        if(dist < distLOD0){
            light.shadows = LightShadows.Hard;
            light.shadowResolution = UnityEngine.Rendering.LightShadowResolution.High;
        }
        else if(dist < distLOD1){
            light.shadows = LightShadows.Hard;
            light.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Low;
        }
        else if(dist < distLOD2){
            light.shadows = LightShadows.None;
        }
        else light.enabled = false;
	}
}
