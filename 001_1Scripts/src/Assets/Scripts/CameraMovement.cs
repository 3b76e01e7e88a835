using UnityEngine;

/// <summary>
/// Tilts the jib and shifts this camera toward the mouse. Both only move part of the way each
/// frame, so they ease in rather than snap.
/// </summary>
public class CameraMovement : MonoBehaviour
{
    [SerializeField]
    GameObject cameraJib;

    [SerializeField]
    private float jibConstraintH;
    [SerializeField]
    private float jibConstraintV;
    [SerializeField]
    private float dollyConstraint;

    float tiltSmooth = 0.5f;

    float screenWidth; //set as float not vector as this is used with input manager, input manager works with a float
    float screenHeight;

    Vector3 screenCenter;

    float horizontalTilt; //Ratio of input value vs center screen
    float verticalTilt;

    float originalY;
    void Start()
    {
        // These run after deserialization, so they override any values set in the inspector.
        jibConstraintH = 10; //Constraint of camera gimbal in degrees
        jibConstraintV = 10;
        dollyConstraint = 0.12f; //Constraint of exposed parameter rate of change
        originalY = transform.localPosition.y;

        screenWidth = Screen.width;
        screenHeight = Screen.height;

        // Screen size is read once at Start. For example, 1920x1080 gives a center of (960, 540).
        screenCenter = new Vector3(screenWidth / 2, screenHeight / 2, 0);
    }

    void Update()
    {
        // On a 1920-wide screen, mouse x 0 gives (0 - 960) / 960 * -1 = 1, tilting z by +10
        // degrees. Mouse x 1920 gives -1.
        horizontalTilt = (Input.mousePosition.x - screenCenter.x) / screenCenter.x * -1; //value between -1 and 1: this is a ratio of the distance from the center of the screen, 
        verticalTilt = (Input.mousePosition.y - screenCenter.y) / screenCenter.y; //ratio can be >1 .. it is wrong to say it represents pixel coordinates

        Quaternion newJibTransform = Quaternion.Euler(new Vector3(cameraJib.transform.rotation.eulerAngles.x, cameraJib.transform.rotation.eulerAngles.y, cameraJib.transform.rotation.eulerAngles.z)
            { z = jibConstraintH * horizontalTilt, x = jibConstraintV * verticalTilt});
        // The factor is deltaTime * 0.5, so at 60 fps about 0.008 of the remaining angle is
        // covered each frame.
        cameraJib.transform.rotation = Quaternion.Slerp(cameraJib.transform.rotation, newJibTransform, Time.deltaTime * tiltSmooth);

        float newY = 1.0f;

        //lower the camera by the larger of the two tilts
        if (dollyConstraint * Mathf.Abs(horizontalTilt) > dollyConstraint * Mathf.Abs(verticalTilt))
        {
            // A tilt of 1 lowers the camera 0.12 below its starting height.
            newY = originalY - dollyConstraint * Mathf.Abs(horizontalTilt);
        }
        else
        {
            newY = originalY - dollyConstraint * Mathf.Abs(verticalTilt);
        }
        
        float newZ = verticalTilt * 0.06f;
        float newX = horizontalTilt * 0.04f;

        // x is negated, so the camera slides toward the mouse side.
        Vector3 newCameraTransform = new Vector3(-newX, newY, (newZ - 0.156f));
        transform.localPosition = Vector3.Slerp(transform.localPosition, newCameraTransform, Time.deltaTime * tiltSmooth);
    }
}
