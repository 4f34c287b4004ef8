/*
 * Holds fixed player-facing texts as static strings: a notification for absent players, a
 * leaving-the-city warning split over two lines by \n, and a social share message with its mail
 * title.
 */
using UnityEngine;

public static class MiscTexts {
    public static readonly string localNotificationAwayMessage = "Hey driver, we haven't seen you in the city for a while. The wheels are getting dusty - could do with a quick spin!";
    public static readonly string levelEndZoneWarning = "YOU ARE LEAVING THE CITY!\nTURN BACK";
    public static readonly string socialShareMessage = "I'm A Parking God! You might be too, check out this AWESOME FREE NEW Parking Simulator Game & try to beat my Score!";
    public static readonly string socialMailTitle = "I'm A Parking God!";
}
