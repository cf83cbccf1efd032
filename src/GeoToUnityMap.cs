/*
 * Converts between latitude/longitude and scene positions with a Mercator projection, offset by a
 * reference point taken from MapNav. The Reset coroutine must finish first, because both indexers
 * subtract or add that reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DrasaNia;

public class GeoToUnityMap : DrasaNia.GameBehaviour
{
    public float height;
    private Vector3 referencePosition;

    public IEnumerator Reset(Action toDoWhenDone)
    {
        var mapNav = this.GetComponent<MapNav>();
        var retryAttempts = 0;
        //first we wait for a lock from the navigation component of the map
        while (!mapNav.gpsFix)
        {
            yield return new WaitForSeconds(0.2f);
            retryAttempts++;
            if (retryAttempts > 20)
            {
                throw new System.Exception("Could not connect with the GPS. Make sure your location services are enabled, and try again.");
            }
        }

        referencePosition = mapNav.iniRef;
        DrasaNia.Console.Log(ConsoleMessageType.Game, "Reference X" + referencePosition.x);

        toDoWhenDone();
    }

    public Vector3 this[GeoLocation geoPoint]
    {
        get { return this.GeoToUnity(geoPoint); }
    }

    public GeoLocation this[Vector3 position]
    {
        get { return this.UnityToGeo(position); }
    }

    private Vector3 GeoToUnity(GeoLocation geoPoint)
    {
        // X is longitude times the Mercator half-extent divided by 18000, which is metres per
        // degree over 100. Z applies the Mercator latitude formula with 1113.195 per degree, and y
        // is height / 100. UnityToGeo inverts both steps.
        return new Vector3((geoPoint.Longitude) * 20037508.3427892f / 18000 - referencePosition.x,
            this.height / 100,
            Mathf.Log(Mathf.Tan((90 + geoPoint.Lattitude) * Mathf.PI / 360)) / (Mathf.PI / 180) * 1113.195f - referencePosition.z);
    }

    private GeoLocation UnityToGeo(Vector3 position)
    {
        return new GeoLocation(
            //convert Mercator X to lon
            (18000 * ((position.x + referencePosition.x) / 20037508.3427892f)),
            //convert Mercator Y to lat
            ((360 / Mathf.PI) * (
                Mathf.Atan(
                    Mathf.Exp((position.z + referencePosition.z) / 1113.195f * (Mathf.PI / 180)))))
            - 90);
    }
}
