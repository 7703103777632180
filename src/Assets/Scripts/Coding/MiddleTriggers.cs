using UnityEngine;

//the drop zone before a container of the book (alternativeTrigger: for a block of the book moved on past the start of a line)
public class MiddleTriggers : MonoBehaviour {
    public Collider2D colliderTrigger;
    public Collider2D alternativeTrigger;
}
