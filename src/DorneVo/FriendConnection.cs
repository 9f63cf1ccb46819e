/*
 * Serializable data holders for a social-connection layer: a command request with a player list, a
 * response with an error code, description and players, per-player connection data, a friend
 * record with name, image and locations, the player's own per-network IDs, and a UnityEvent
 * carrying a friend record.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Utils.MiniJSON;

namespace DorneVo
{
    [Serializable]
    public class RequestData
    {
        public string command;
        /// <summary>
        /// Created inline, so callers can add players without a null check.
        /// </summary>
        public List<PlayerData> players = new List<PlayerData>();
    }

    [Serializable]
    public class ResponseData
    {
        public int error;
        public string description;
        public PlayerData[] players;


    }

    [Serializable]
    public class PlayerData
    {
        public int connection;
        public string connectionId;
        public string[] locations;
    }

    [Serializable]
    public class FriendConnection
    {
        public ConnectionType connection;
        public string connectionId;
        public string name;
        public string imageUrl;
        public Texture2D image;
        public string[] locations;
        public string currentLocation;
    }

    public class MyConnections
    {
        public string facebookId;
        public string gamecenterId;
        public string googleplayId;
        public string kongregateId;
    }

    public class SocialEvent : UnityEngine.Events.UnityEvent<FriendConnection>
    {

    }
}
