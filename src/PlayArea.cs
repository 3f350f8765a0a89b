/*
 * Builds the 81-tile grid and scrambles it when the ship is hit. Start instantiates tiles from a
 * fixed quota of prefab indices plus a center tile, initialises them and computes power. GetHit is
 * called by GameController for each torpedo. It swaps and rotates random tiles, moves one ship
 * system's connector tile, then recomputes power once.
 */
using UnityEngine;

public class PlayArea : MonoBehaviour
{
    public GameObject[] tilePrefabs;
    public GameObject centerTilePrefab;

    /// <summary>
    /// Both counts rise by one each time GameController raises difficulty.
    /// </summary>
    public int numTilesToSwapOnHit = 10;
    public int numTilesToRotate = 10;

    int numFourWay = 6;
    int numThreeWay = 10;
    int numBlanks = 10;

    // Start is called before the first frame update
    void Start()
    {
        int squareCount = 80;
        for (int i = 0; i < squareCount; i++)
        {
            GameObject prefab = tilePrefabs[NextTileType()];

            GameObject newTile = Instantiate(prefab, transform);
            int randomSibling = Random.Range(0, transform.childCount);
            // Inserting each new tile at a random sibling position shuffles the grid order as it
            // is built.
            newTile.transform.SetSiblingIndex(randomSibling);
        }

        GameObject centerTile = Instantiate(centerTilePrefab, transform);
        // Index 40 is the middle of the 81 slots: row 4, column 4 of the 9-wide grid.
        centerTile.transform.SetSiblingIndex(squareCount / 2);

        Tile.InitAll();
        Tile.RunPowerCheck();
    }

    public void GetHit()
    {
        // A dragged tile sits outside the grid, with an empty placeholder in its slot. Putting it
        // back first means every one of the 81 children has a Tile before they are indexed.
        if (Tile.tileBeingDragged != null)
        {
            Tile.tileBeingDragged.ReturnToPlaceholderSpot();
        }

        for (int i = 0; i < numTilesToSwapOnHit; i++)
        {
            int index1 = Random.Range(0, 81);
            int index2 = Random.Range(0, 81);

            Tile tile1 = transform.GetChild(index1).GetComponent<Tile>();
            Tile tile2 = transform.GetChild(index2).GetComponent<Tile>();

            // Passing false skips the power check here; power is recomputed once at the end
            // instead of after every swap.
            tile1.SwapWith(tile2, false);
        }

        Ship ship = FindObjectOfType<Ship>();
        Ship.ShipSystem ss = ship.shipSystems[Random.Range(0, ship.shipSystems.Length)];
        // Swaps a random tile into a random system's connector slot. If either tile is fixed, the
        // swap does nothing.
        transform.GetChild(ss.ConnectorIndex).GetComponent<Tile>().SwapWith(transform.GetChild(Random.Range(0, 81)).GetComponent<Tile>(), true);

        for (int x = 0; x < numTilesToRotate; x++)
        {
            int index3 = Random.Range(0, 81);
            Tile tile3 = transform.GetChild(index3).GetComponent<Tile>();
            tile3.RandomRot();
        }

        Tile.RunPowerCheck();
    }

    int NextTileType()
    {
        // Hands out the quotas first: the first six calls return 3, the next ten return 2, the
        // next ten return 4, and every later call returns 0 or 1.
        if (numFourWay > 0)
        {
            numFourWay--;
            return 3;
        } else if (numThreeWay > 0)
        {
            numThreeWay--;
            return 2;
        } else if (numBlanks > 0)
        {
            numBlanks--;
            return 4;
        } else
        {
            return Random.Range(0, 2);
        }
    }

    int RandomTileNumber()
    {
        int i = Random.Range(0, 4);
        if (i == 3)
        {
            i = Random.Range(2, 4);
        }

        return i;
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
