/*
 * Fills in a list item's label: InitZhangDan puts the given string into the Text on the object's
 * first child.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class OrderIterm : MonoBehaviour
{
    void Start()
    {
      
    }
    void Update()
    {

    }

    public void InitZhangDan(string str)
    {
        // Called through SendMessage by Read when it creates OrderItem rows.
        transform.GetChild(0).GetComponent<Text>().text = str;
    }
}
