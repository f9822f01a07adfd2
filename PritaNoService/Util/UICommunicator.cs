/*
 * Message channel to the UI: sends messages, and registers per-action listeners or endpoints whose
 * handler returns a MessageBody.
 */
using System;

namespace PritaNoService.Util
{
  public interface UICommunicator
  {
    void WriteMessage(MessageBase message);
    void WriteMessageInternal(MessageBase message);
    void RegisterListener(string actionName, Action<MessageBody> handler);
    /// <summary>
    /// Listeners are removed by action name plus handler, endpoints by action name alone.
    /// </summary>
    void RemoveListener(string actionName, Action<MessageBody> handler);
    void RegisterEndpoint(string actionName, Func<MessageBody, MessageBody> handler);
    void RemoveEndpoint(string actionName);
  }
}
