/*
 * Implements one cell of a 9-wide pipe grid whose layout is the sibling order under the grid
 * parent, so moving a tile means changing its sibling index. Each tile has four connection flags
 * that turn with its rotation. RunPowerCheck resets power to the source tiles and flood-fills
 * through pairs of facing connections, and Ship reads the resulting isPowered flags. Clicking
 * rotates a tile and drag and drop swaps two; each change reruns the power check. Fixed tiles
 * refuse both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Tile : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler, IPointerClickHandler
{
    Image image;
    /// <summary>
    /// These are indexed clockwise from up in the unrotated graphic; HasConnectionTowards maps a
    /// grid direction onto them.
    /// </summary>
    public bool[] Connections;

    GameObject graphics;

    public bool isFixed;
    public bool isPowerSource;
    public bool isPowered;

    static Tile FixedTile;

    /// <summary>
    /// This is static, so only one drag is tracked at a time. PlayArea.GetHit also reads it to put
    /// the tile back before shuffling.
    /// </summary>
    public static Tile tileBeingDragged;
    GameObject dragDummyPlaceholder;
    Transform gridObject;
    /// <summary>
    /// This snapshot is taken in InitAll, or on the first power check if InitAll has not run.
    /// </summary>
    static Tile[] allTiles;

    /// <summary>
    /// SetRotation keeps this in 0..3; each step is a quarter turn clockwise.
    /// </summary>
    public int myRotation;

    public Color SystemOfflineColor;
    public Color SystemOnlineColor;

    public AudioClip SoundRotate;
    public AudioClip SoundSwap;

    public void Init()
    {
        // The grid parent is remembered so a drag can later return the tile to it.
        gridObject = transform.parent;
        image = GetComponent<Image>();
        if (isFixed)
        {
            FixedTile = this;
        }

        if (transform.childCount > 0)
        {
            Transform t = transform.GetChild(0);
            if (t != null)
            {
                graphics = t.gameObject;
            }
        }

        // Fixed tiles keep their authored rotation because RandomRot skips them.
        RandomRot();
    }

    private void Update()
    {
        if (isPowered)
        {
            if (graphics != null)
            {
                graphics.GetComponent<Image>().color = SystemOnlineColor;
            }
        } else
        {
            if (graphics != null)
            {
                graphics.GetComponent<Image>().color = SystemOfflineColor;
            }
        }
    }

    public static void InitAll()
    {
        allTiles = FindObjectsOfType<Tile>();
        foreach(Tile tile in allTiles)
        {
            tile.Init();
        }
    }

    public static void RunPowerCheck()
    {
        if (allTiles == null)
        {
            allTiles = FindObjectsOfType<Tile>();
        }

        List<Tile> powerTiles = new List<Tile>();
        foreach (Tile tile in allTiles)
        {
            // Every tile starts from its own source flag, so power left over from the previous
            // layout is cleared before spreading.
            tile.isPowered = tile.isPowerSource;
            if (tile.isPowered)
            {
                powerTiles.Add(tile);
            }
        }

        foreach (Tile powerTile in powerTiles)
        {
            powerTile.SpreadPower();
        }
    }

    void SpreadPower()
    {
        List<int> neighbours = new List<int>();

        int myIndex = transform.GetSiblingIndex();
        // Indices 0..80 form a 9x9 grid. An index of 9 or more has a row above and 71 or less a
        // row below; columns 0 and 8 lack a left and a right neighbour. Index 40 gets all four.
        if (myIndex >= 9)
        {
            neighbours.Add(0);
        }
        if (myIndex <= 71)
        {
            neighbours.Add(2);
        }
        if (myIndex % 9 != 0)
        {
            neighbours.Add(3);
        }
        if (myIndex % 9 != 8)
        {
            neighbours.Add(1);
        }


        // Power flows only when both tiles face each other. A neighbour is marked before
        // recursing, so each tile is entered once and loops in the pipes end.
        foreach (int s in neighbours)
        {
            if (IsConnectedTo(s))
            {
                Tile neighbour = GetNeighbourByDir(s);
                if (!neighbour.isPowered)
                {
                    neighbour.isPowered = true;
                    neighbour.SpreadPower();
                }
            }
        }
    }

    Tile GetNeighbourByDir(int dir)
    {
        int myIndex = transform.GetSiblingIndex();
        int neighbourIndex = 0;

        if (dir == 0)
        {
            // Up and down step by the grid width of 9, left and right by 1. SpreadPower only asks
            // for directions it has already found to be inside the grid.
            neighbourIndex = myIndex - 9;
        }
        if (dir == 1)
        {
            neighbourIndex = myIndex + 1;
        }
        if (dir == 2)
        {
            neighbourIndex = myIndex + 9;
        }
        if (dir == 3)
        {
            neighbourIndex = myIndex - 1;
        }

        Transform neighbour = transform.parent.GetChild(neighbourIndex);
        if (neighbour == null)
        {
            Debug.LogError("Invalid neighbour: " + neighbourIndex);
            return null;
        }

        return neighbour.GetComponent<Tile>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isFixed)
        {
            return;
        }

        // Each click turns the tile a quarter turn clockwise and rechecks power.
        SetRotation(myRotation + 1);

        AudioSource.PlayClipAtPoint(SoundRotate, Camera.main.transform.position, .25f);

        RunPowerCheck();
    }

    public void RandomRot()
    {
        if (isFixed)
        {
            return;
        }

        SetRotation(Random.Range(0, 4));
    }

    void SetRotation(int r)
    {
        myRotation = r % 4;
        // A negative z angle makes a rising myRotation turn clockwise, matching the clockwise
        // order of Connections.
        graphics.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -90 * myRotation));
    }

    private bool IsConnectedTo(int neighbourDirection)
    {
        // Connection stored clockwise, meaning up, right, down , left.
        // We'll index it by integers, 0 thru 3 with 2 being the opposite direction of 0 and so on.

        if (HasConnectionTowards(neighbourDirection))
        {
            Tile neighbour = GetNeighbourByDir(neighbourDirection);
            // Adding 2 gives the opposite side; values up to 5 work because HasConnectionTowards
            // reduces modulo 4.
            if (neighbour.HasConnectionTowards(neighbourDirection + 2))
            {
                return true;
            }
        }

        return false;
    }

    public bool HasConnectionTowards(int dir)
    {
        // Undoes the rotation to find the unrotated flag. With myRotation 1, asking for right (1)
        // reads Connections[0], the side that faced up before the turn.
        return Connections[(dir - myRotation + 4) % 4];
    }

    // Methods for drag and drop

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (isFixed)
        {
            return;
        }

        // If it can be dragged, create a dummy object
        int siblingIndex = transform.GetSiblingIndex();
        // Leaving the grid parent lets the tile move freely over the layout. The empty placeholder
        // keeps its slot, so the other tiles do not shift.
        transform.SetParent(gridObject.parent);

        dragDummyPlaceholder = new GameObject();
        dragDummyPlaceholder.transform.SetParent(gridObject, false);
        dragDummyPlaceholder.AddComponent<RectTransform>();
        dragDummyPlaceholder.transform.SetSiblingIndex(siblingIndex);

        tileBeingDragged = this;

        // Stops the dragged tile from catching raycasts, so the drop lands on the tile beneath the
        // pointer.
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // If the drag was ended elsewhere, for example by GetHit returning the tile, the pointer
        // drag is dropped and raycasts are restored.
        if (tileBeingDragged != this)
        {
            eventData.pointerDrag = null;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
            return;
        }

        if (isFixed)
        {
            return;
        }

        GetComponent<RectTransform>().position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (isFixed)
        {
            return;
        }

        // If the tile is still outside the grid, no tile took the drop, so it goes back to its
        // original slot.
        if (transform.parent != gridObject)
        {
            ReturnToPlaceholderSpot();
        }

        GetComponent<CanvasGroup>().blocksRaycasts = true;
        tileBeingDragged = null;
    }

    public void ReturnToPlaceholderSpot()
    {
        transform.SetParent(gridObject);
        transform.SetSiblingIndex(dragDummyPlaceholder.transform.GetSiblingIndex());

        dragDummyPlaceholder.transform.SetParent(null);
        Destroy(dragDummyPlaceholder);
        tileBeingDragged = null;
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (isFixed)
        {
            return;
        }

        if (tileBeingDragged != null)
        {
            Tile t = tileBeingDragged;
            // The dragged tile must be back in the grid before the sibling indices are swapped.
            t.ReturnToPlaceholderSpot();

            SwapWith(t);

            AudioSource.PlayClipAtPoint(SoundSwap, Camera.main.transform.position, .25f);
        }
    }

    public void SwapWith(Tile other, bool doPowerCheck = true)
    {
        if (isFixed || other.isFixed)
        {
            return;
        }

        int otherIndex = other.transform.GetSiblingIndex();
        int myIndex = transform.GetSiblingIndex();

        // These two moves swap the slots whichever index is larger: with this tile at 2 and the
        // other at 5, this tile ends at 5 and the other at 2.
        other.transform.SetSiblingIndex(myIndex);
        transform.SetSiblingIndex(otherIndex);

        if (doPowerCheck)
        {
            RunPowerCheck();
        }
    }
}
