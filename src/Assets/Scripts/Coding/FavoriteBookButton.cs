using UnityEngine;

//the coding scene's "FavoriteBook" button: marks the open book a favourite
public class FavoriteBookButton : MonoBehaviour {
    tk2dUIItem item;

    void Awake() {
        item = GetComponent<tk2dUIItem>();
    }

    /// <summary>
    /// Paired with OnDisable, so a disabled button never marks and re-enabling adds no second
    /// handler.
    /// </summary>
    void OnEnable() {
        item.OnClick += markFavorite;
    }

    void OnDisable() {
        item.OnClick -= markFavorite;
    }

    void markFavorite() {
        BlockCodingSequenceLoader.instance.Save(null);
        BlockCodingSequenceLoader.instance.MarkFavorite(SaveManager.LoadedCodingBook);
    }
}
