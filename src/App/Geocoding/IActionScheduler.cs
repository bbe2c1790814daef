/*
 * Abstraction that accepts an Action and queues it for later execution.
 */
namespace App.Geocoding
{
    using System;

    internal interface IActionScheduler
    {
        void Enqueue(Action action);
    }
}
