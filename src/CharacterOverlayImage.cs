/*
 * Keeps a face sprite renderer and the sorting order it had when assigned, so later calls can move
 * it to another sorting layer with an order offset added to that base.
 */
using UnityEngine;

namespace SpookyUnits.Plugin;

public class CharacterOverlayImage : MonoBehaviour {
    SpriteRenderer spriteBase;
    int baseInitialSortingOrder = 0;

    public void SetSpriteRenderer(SpriteRenderer spriteRenderer) {
        spriteBase = spriteRenderer;
        baseInitialSortingOrder = spriteBase.sortingOrder;
    }

    public void SetSortingOrder(int sortingLayer, int sortingOrderOffset) {
        spriteBase.sortingLayerID = sortingLayer;
        spriteBase.sortingOrder = baseInitialSortingOrder + sortingOrderOffset;
    }
}
