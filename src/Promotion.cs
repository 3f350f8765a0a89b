using UnityEngine;

public class Promotion : MonoBehaviour
{
    CanvasGroup cg;
    // Start is called before the first frame update
    void Start()
    {
        cg = GetComponent<CanvasGroup>();
    }

    public void ShowPromotion()
    {
        // Shows the banner at full opacity; Update fades it out over two seconds.
        cg.alpha = 1;
    }

    // Update is called once per frame
    void Update()
    {
        cg.alpha -= Time.deltaTime / 2f;
    }
}
