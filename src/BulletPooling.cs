/*
 * Makes poolSize inactive copies of bulletPrefab in Start and hands them out through GetBullet,
 * which returns the first copy that is still inactive, or null when every copy is active or
 * poolSize is 0. A bullet becomes free again once it is deactivated, and calling GetBullet before
 * Start throws because the list is created in Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletPooling : MonoBehaviour
{
    [Tooltip("The bullet prefab that the helicopter shoots")]
    [SerializeField] private GameObject bulletPrefab;
    [Tooltip("How many bullets are created when the game starts")]
    [SerializeField] private int poolSize;
    private List<GameObject> bulletsList;

    void Start()
    {
        bulletsList = new List<GameObject>();
        for (int i = 0; i < poolSize; i++)
        {
            GameObject bullet = Instantiate(bulletPrefab);
            bullet.SetActive(false);
            bulletsList.Add(bullet);
        }
    }

    public GameObject GetBullet()
    {
        for (int i = 0; i < bulletsList.Count; i++)
        {
            if (!bulletsList[i].activeSelf)
            {
                return bulletsList[i];
            }
        }
        return null;
    }
}
