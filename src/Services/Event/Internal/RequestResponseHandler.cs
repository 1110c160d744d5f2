/*
 * Tracks requests awaiting a reply, keyed by message id, each with a Synchronizer that one thread
 * blocks on and another fills. A caller registers a request to obtain an id, then calls
 * GetResponse, while the receiving side calls PutResponse with the same id. GetResponse removes
 * the entry once it returns or times out. The dictionary is the shared state and is locked for
 * registration, cancellation and teardown. After Destroy, pending waiters are woken and new
 * requests are no longer recorded.
 */
using System.Collections.Generic;
using Almevex.Event;
using Almevex.Util;

namespace Almevex.Services.Event.Internal
{
    internal class RequestResponseHandler
    {
        private static readonly Logger logger = Logger.GetLogger(typeof(RequestResponseHandler));

        private readonly Counter _messageCounter;
        private readonly long _timeoutPeriod;
        private volatile bool _isDestroyed;

        /// <summary>
        /// Maps a message id to the holder a waiting thread blocks on; an entry lives from
        /// RegisterRequest until GetResponse, CancelRequest or Destroy removes it.
        /// </summary>
        private readonly SafeDictionary<long, Synchronizer> _responsesAwaited = new SafeDictionary<long, Synchronizer>();

        public RequestResponseHandler(long timeoutPeriod)
        {
            _messageCounter = Counter.Instance;
            _timeoutPeriod = timeoutPeriod;
            _isDestroyed = false;
        }

        public long RegisterRequest(long? messageId)
        {
            lock (_responsesAwaited)
            {
                // A missing or zero id is replaced by the next counter value, so zero is never
                // used as a key.
                if (!messageId.HasValue || messageId.Value == 0)
                    messageId = _messageCounter.NextValue();

                // If destroyed then do not register a new request
                if (_isDestroyed)
                    return messageId.Value;

                var responseHolder = new Synchronizer();
                _responsesAwaited[messageId.Value] = responseHolder;
                return messageId.Value;
            }
        }

        public void CancelRequest(long messageId)
        {
            Synchronizer responseHolder;
            lock (_responsesAwaited)
            {
                responseHolder = _responsesAwaited[messageId];
                _responsesAwaited.Remove(messageId);
            }

            if (responseHolder != null)
            {
                responseHolder.Cancel();
            }
        }

        /// <summary>
        /// Returns false if no thread was waiting for a response with the given message Id. Otherwise returns true.
        /// </summary>
        public bool PutResponse(long messageId, Almevex.Event.Event responseEvent, bool enforceSequencing)
        {
            Synchronizer responseHolder = _responsesAwaited[messageId];

            if (responseHolder == null) 
                return false;

            var response = new ResponseWrapper(responseEvent);
            // Put returns false if the holder already timed out or was cancelled; the method still
            // returns true in that case but does not block.
            bool newResponse = responseHolder.Put(response);

            if (newResponse)
            {
                // With sequencing on, the delivering thread stays blocked until the consumer
                // releases the wrapper or the request is cancelled.
                if (enforceSequencing)
                {
                    response.WaitOnLock();
                }
            }
            return true;
        }

        public IResponseWrapper GetResponse(long messageId)
        {
            return GetResponse(messageId, _timeoutPeriod);
        }

        public IResponseWrapper GetResponse(long messageId, long timeout)
        {
            Synchronizer responseHolder = _responsesAwaited[messageId];

            // A null lookup, such as for an id registered after Destroy, returns null at once
            // instead of waiting.
            if (responseHolder == null) 
                return null;

            IResponseWrapper result;
            try
            {
                result = responseHolder.Get(timeout);
            }
            catch (ResponseTimeoutException e)
            {
                // A cancel also lands here, since Synchronizer.Get throws this exception when
                // woken without a response; after Destroy that case returns null without logging.
                _responsesAwaited.Remove(messageId);

                // If handler was destroyed then just dont return anything
                if (_isDestroyed)
                    return null;

                logger.Warn("EventService timed out waiting for response with messageId " + messageId + ": " + e.Message);

                throw;
            }
            _responsesAwaited.Remove(messageId);
            return result;
        }

        public void Destroy()
        {
            logger.Info("RequestResponseHandler.Destroy() - called.");

            // Set before taking the lock, so a RegisterRequest queued behind this call skips
            // adding new entries.
            _isDestroyed = true;

            List<long> tempMessageIdList;
            lock (_responsesAwaited)
            {
                // The keys are copied first because entries are removed during the loop.
                tempMessageIdList = new List<long>(_responsesAwaited.Keys);
                foreach (var messageId in tempMessageIdList)
                {
                    Synchronizer responseHolder = _responsesAwaited[messageId];
                    logger.Debug("EventService is cancelling request " + messageId);
                    responseHolder.Cancel();
                    _responsesAwaited.Remove(messageId);
                }
            }
        }
    }
}
