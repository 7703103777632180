/*
 * A control point of a BezierCurve, holding two handle transforms whose world positions shape the
 * segments on either side. It also places a neighbouring curve end to end through its "ConnectA"
 * and "ConnectB" children.
 */
using UnityEngine;

public class BezierPoint : MonoBehaviour
{
    public Transform handle1;
    public Transform handle2;
    private BezierCurve parentCurve;

    public void Clear() {
        // Removes a child named "Next" if one exists.
        Transform next = transform.Find("Next");
        if (next) {
            DestroyImmediate(next.gameObject);
        }
    }

    public void ResetHandles() {
        if (handle1 != null) {
            handle1.localPosition = Vector3.zero;
            handle1.localRotation = Quaternion.identity;
        }
        if (handle2 != null) {
            handle2.localPosition = Vector3.zero;
            handle2.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Caches the parent's BezierCurve after the first successful lookup.
    /// </summary>
    public BezierCurve GetCurve() {
        if (!parentCurve && transform.parent) {
            parentCurve = transform.parent.GetComponent<BezierCurve>();
        }
        return parentCurve;
    }

    public void FlipCurveHorizontal(int buildDir) {
        transform.localScale = new Vector3(-1, 1, 1);

        Transform nextPoint = transform.Find("ConnectB");
    }
    /// <summary>
    /// Moves theCurve so that its entry connector sits on this object's exit connector: "ConnectA"
    /// meets "ConnectB" when buildDir is 1, the reverse otherwise. Both connectors must exist.
    /// </summary>
    public void Align(BezierCurve theCurve, int buildDir = 1) {
        Transform currentConnect;
        Transform nextPoint;
        if (buildDir == 1) {
            currentConnect = transform.Find("ConnectB");
            nextPoint = theCurve.transform.Find("ConnectA");
        }
        else {
            currentConnect = transform.Find("ConnectA");
            nextPoint = theCurve.transform.Find("ConnectB");
        }

        Quaternion currQuat = currentConnect.transform.rotation;
         print("curr: " + currQuat.eulerAngles.y);
        Quaternion nextQuat = nextPoint.transform.rotation;
         print("next: " + nextQuat.eulerAngles.y);
        // The next connector's yaw is negated before it is combined with the current connector's
        // rotation.
        nextQuat = Quaternion.Euler(new Vector3(nextQuat.eulerAngles.x, -nextQuat.eulerAngles.y, nextQuat.eulerAngles.z));
        print("inverse: " + nextQuat.eulerAngles.y);
        // The curve's yaw is multiplied by its x scale, so a mirrored curve with scale −1
        // contributes the opposite yaw.
        Quaternion pointQuat = Quaternion.Euler(new Vector3(theCurve.transform.eulerAngles.x, theCurve.transform.eulerAngles.y * theCurve.transform.localScale.x, theCurve.transform.eulerAngles.z));
        theCurve.transform.rotation = pointQuat * currQuat * nextQuat;
        print ("curve rot: " + theCurve.transform.localEulerAngles.y);
        // The offset is taken after rotating, so the next connector lands exactly on the current
        // one.
        Vector3 delta = theCurve.transform.position - nextPoint.position;
        theCurve.transform.position = currentConnect.position + delta;
    }

    /// <summary>
    /// Prefers the assigned handle field. If none is assigned, it looks for a child "Handle1" or
    /// "Handle2", and if that is missing it creates one at local offset (20, 20, 0). A created
    /// handle is stored in handle1 for 1 and in handle2 for any other value, while a child found by
    /// name is returned without being stored.
    /// </summary>
    public Vector3 GetHandle(int which) {
        if (which == 1 && handle1 != null)
            return handle1.position;
        if (which == 2 && handle2 != null)
            return handle2.position;

        Transform handle = transform.Find("Handle" + which);
        if (!handle) {
            handle = new GameObject().transform;
            handle.SetParent(this.transform);
            handle.name = "Handle" + which;
            handle.localPosition = new Vector3(20, 20, 0);
            if (which == 1) {
                handle1 = handle;
            }
            else {
                handle2 = handle;
            }
        }
        if (handle == null)
            handle = this.transform;

        return handle.position;
    }
}
