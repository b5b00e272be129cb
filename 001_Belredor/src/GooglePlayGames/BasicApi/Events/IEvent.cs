/*
 * Event visibility values plus the events client contract: fetch all events, or one event by id,
 * from a DataSource with the answer passed to a status callback, and increment an event by a step
 * count.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Events
{
    public enum EventVisibility
    {
        Hidden = 1,
        Revealed = 2,
    }

    public interface IEventsClient
    {
        void FetchAllEvents(
            DataSource source,
            Action<ResponseStatus, List<IEvent>> callback);

        void FetchEvent(
            DataSource source,
            string eventId,
            Action<ResponseStatus, IEvent> callback);

        void IncrementEvent(string eventId, uint stepsToIncrement);
    }
}
