/*
 * Cycles an Image through the imgs sprites every three seconds, starting three seconds after Start
 * and wrapping back to the first sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingImgAN : MonoBehaviour
{
    public Sprite[] imgs;
    int count;
    void Start()
    {
        InvokeRepeating("UpdateIMG", 3, 3);
    }

    void UpdateIMG()
    {
        GetComponent<Image>().sprite = imgs[count];
        count++;
        // imgs needs at least one sprite; with three, count runs 0, 1, 2 and then resets to 0.
        if (count >= imgs.Length)
        {
            count = 0;
        }
    }
}
