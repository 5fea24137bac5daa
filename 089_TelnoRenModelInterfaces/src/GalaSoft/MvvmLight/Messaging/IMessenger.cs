using System;

using GalaSoft.MvvmLight.Helpers;

namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// Sends messages (instances of the <see cref="MessageBase" /> class) to other objects.
    /// </summary>
    public interface IMessenger
    {
        #region Registering
        /// <summary>
        /// Registers a recipient for a type of message TMessage. The action parameter will be 
        /// executed when a message of type TMessage is sent. When registering a recipient, 
        /// all messages of type TMessage will be taken into account. Message sending 
        /// methods allow derived messages (ie. SomeChild : SomeBase) too.
        /// </summary>
        /// <typeparam name="TMessage">The type of message that the recipient wants to 
        /// receive.</typeparam>
        /// <param name="recipient">The recipient that will receive the messages.</param>
        /// <param name="action">The action that will be executed when a message
        /// of type TMessage is sent.</param>
        /// <param name="keepTargetAlive">If true, the target of the Action will be kept
        /// as a hard reference, which might cause memory leaks. You should only set this
        /// parameter to true if the action is using closures.</param>
        void Register<TMessage>(object recipient, Action<TMessage> action, bool keepTargetAlive = false);

        /// <summary>
        /// Registers a recipient for a type of message TMessage.
        /// The action parameter will be executed when a message of type TMessage is sent.
        /// </summary>
        /// <typeparam name="TMessage">The type of message that the recipient wants to receive.</typeparam>
        /// <param name="recipient">The recipient that will receive the messages.</param>
        /// <param name="receiveDerivedMessagesToo">If true, message types deriving from
        /// TMessage will also be transmitted to the recipient.</param>
        /// <param name="action">The action that will be executed when a message of type TMessage is sent.</param>
        /// <param name="keepTargetAlive">If true, the target of the Action will be kept
        /// as a hard reference, which might cause memory leaks. You should only set this
        /// parameter to true if the action is using closures.</param>
        void Register<TMessage>(object recipient, bool receiveDerivedMessagesToo, Action<TMessage> action, bool keepTargetAlive = false);
        
        /// <summary>
        /// Registers a recipient for a type of message TMessage.
        /// The action parameter will be executed when a message of type TMessage and a matching token are sent.
        /// When registering a recipient, all messages of type TMessage will be taken into account. Message
        /// sending methods allow derived messages (ie. SomeChild : SomeBase) too.
        /// </summary>
        /// <typeparam name="TMessage">The type of message that the recipient wants to
        /// receive.</typeparam>
        /// <param name="recipient">The recipient that will receive the messages.</param>
        /// <param name="token">Used to distinguish the messages targeted to a same recipient.
        /// If the sending object don't send a message with a matching token, the action won't be executed.</param>
        /// <param name="action">The action that will be executed when a message of type TMessage is sent.</param>
        /// <param name="keepTargetAlive">If true, the target of the Action will be kept
        /// as a hard reference, which might cause memory leaks. You should only set this
        /// parameter to true if the action is using closures.</param>
        void Register<TMessage>(object recipient, object token, Action<TMessage> action, bool keepTargetAlive = false);
        
        /// <summary>
        /// Registers a recipient for a type of message TMessage.
        /// The action parameter will be executed when a message of type TMessage and a matching token are sent.
        /// When registering a recipient, all messages of type TMessage will be taken into account. Message
        /// sending methods allow derived messages (ie. SomeChild : SomeBase) too
        /// </summary>
        /// <typeparam name="TMessage">The type of message that the recipient wants to
        /// receive.</typeparam>
        /// <param name="recipient">The recipient that will receive the messages.</param>
        /// <param name="token">Used to distinguish the messages targeted to a same recipient.
        /// If the sending object don't send a message with a matching token, the action won't be executed.</param>
        /// <param name="receiveDerivedMessagesToo">If true, message types deriving from
        /// TMessage will also be transmitted to the recipient. For example, if a SendOrderMessage
        /// and an ExecuteOrderMessage derive from OrderMessage, registering for OrderMessage
        /// and setting receiveDerivedMessagesToo to true will send SendOrderMessage
        /// and ExecuteOrderMessage to the recipient that registered.</param>
        /// <param name="action">The action that will be executed when a message of type TMessage is sent.</param>
        /// <param name="keepTargetAlive">If true, the target of the Action will be kept
        /// as a hard reference, which might cause memory leaks. You should only set this
        /// parameter to true if the action is using closures.</param>
        void Register<TMessage>(object recipient, object token, bool receiveDerivedMessagesToo, Action<TMessage> action, bool keepTargetAlive = false);
        #endregion

        #region Sending
        /// <summary>
        /// Sends a message to registered recipients. The message will reach all recipients that
        /// are registered for this message type using one of the Register methods.
        /// </summary>
        /// <typeparam name="TMessage">The type of message that will be sent.</typeparam>
        /// <param name="message">The message to send to registered recipients.</param>
        void Send<TMessage>(TMessage message);

        /// <summary>
        /// Sends a message to registered recipients. The message will reach only recipients that
        /// are registered for this message type using one of the Register methods, and that
        /// are of the targetType.
        /// </summary>
        /// <typeparam name="TMessage">The type of message that will be sent.</typeparam>
        /// <typeparam name="TTarget">The type of recipients that will receive
        /// the message. The message won't be sent to recipients of another type.</typeparam>
        /// <param name="message">The message to send to registered recipients.</param>
        void Send<TMessage, TTarget>(TMessage message);

        /// <summary>
        /// Sends a message to registered recipients. The message will reach only recipients that
        /// are registered for this message type using one of the Register methods
        /// with a token matching the token passed to this method.
        /// </summary>
        /// <typeparam name="TMessage">The type of message that will be sent.</typeparam>
        /// <param name="message">The message to send to registered recipients.</param>
        /// <param name="token">The token that registered recipients must match.</param>
        void Send<TMessage>(TMessage message, object token);
        #endregion

        #region Unregistering
        /// <summary>
        /// Unregisters a messager recipient completely. After this method is executed, the recipient will
        /// not receive any messages anymore.
        /// </summary>
        /// <remarks>
        /// Unregisters all message types. Should you want to unregister only from a specific message type,
        /// use Unregister with a message type parameter.
        /// </remarks>
        /// <param name="recipient">The recipient that must be unregistered.</param>
        void Unregister(object recipient);

        /// <summary>
        /// Unregisters a message recipient for a given type of messages only. After this method
        /// is executed, the recipient will not receive messages of type TMessage anymore, but will
        /// continue to receive other message types, if it registered for them previously.
        /// </summary>
        /// <typeparam name="TMessage">The type of messages that the recipient wants
        /// to unregister from.</typeparam>
        /// <param name="recipient">The recipient that must be unregistered.</param>
        void Unregister<TMessage>(object recipient);

        /// <summary>
        /// Unregisters a message recipient for a given type of messages and for a given action.
        /// Other message types will still be transmitted to the recipient (if it registered for them
        /// previously). Other actions that have been registered for the message type TMessage and
        /// for the given recipient (if available) will also remain available.
        /// </summary>
        /// <typeparam name="TMessage">The type of messages that the recipient wants
        /// to unregister from.</typeparam>
        /// <param name="recipient">The recipient that must be unregistered.</param>
        /// <param name="action">The action that must be unregistered for
        /// the recipient and for the message type TMessage.</param>
        void Unregister<TMessage>(object recipient, Action<TMessage> action);
        
        /// <summary>
        /// Unregisters a message recipient for a given type of messages and for a given token.
        /// Other message types will still be transmitted to the recipient (if it registered for them
        /// previously). Other tokens that have been registered for the message type TMessage and
        /// for the given recipient (if available) will also remain available.
        /// </summary>
        /// <typeparam name="TMessage">The type of messages that the recipient wants
        /// to unregister from.</typeparam>
        /// <param name="recipient">The recipient that must be unregistered.</param>
        /// <param name="token">The token for which the recipient must be unregistered.</param>
        void Unregister<TMessage>(object recipient, object token);
        
        /// <summary>
        /// Unregisters a message recipient for a given type of messages, for a given action and a given token.
        /// Other message types will still be transmitted to the recipient (if it registered for them
        /// previously). Other actions that have been registered for the message type TMessage,
        /// for the given recipient and other tokens (if available) will also remain available.
        /// </summary>
        /// <typeparam name="TMessage">The type of messages that the recipient wants
        /// to unregister from.</typeparam>
        /// <param name="recipient">The recipient that must be unregistered.</param>
        /// <param name="token">The token for which the recipient must be unregistered.</param>
        /// <param name="action">The action that must be unregistered for
        /// the recipient and for the message type TMessage.</param>
        void Unregister<TMessage>(object recipient, object token, Action<TMessage> action);
        #endregion
    }
}
