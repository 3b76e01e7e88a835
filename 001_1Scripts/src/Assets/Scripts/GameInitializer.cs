/*
 * In Awake, loads the card data first and then collects the table positions.
 */
using UnityEngine;

public class GameInitializer : MonoBehaviour
{
    [SerializeField]
    private void Awake()
    {
        CardDataUtility.Initialize();
        GameManager.Initialize();
    }
}
