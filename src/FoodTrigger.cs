using UnityEngine;

public class FoodTrigger : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Flags an animal as eating while it is inside the food trigger volume. Throws if an
    /// "animal"-tagged collider has no AnimalController.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "animal")
        {
            other.GetComponent<AnimalController>().isEating = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "animal")
        {
            other.GetComponent<AnimalController>().isEating = false;
        }
    }
}
