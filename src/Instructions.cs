/*
 * Shows its child pages one at a time. Enabling resets to the first page, each key press hides the
 * current page and shows the next, and after the last page the whole object turns itself off.
 */
using UnityEngine;

public class Instructions : MonoBehaviour
{
    int active;

    private void OnEnable()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(i == 0);
        }
        active = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.anyKeyDown)
        {
            transform.GetChild(active).gameObject.SetActive(false);
            active++;
            if (active < transform.childCount)
            {
                transform.GetChild(active).gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
