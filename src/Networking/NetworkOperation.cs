/*
 * Wraps a GameSparks LogEventRequest. Execute stamps the current backup version, sends the request
 * and hands the response to the callback given to the constructor. FinishOp later runs the
 * completion action given to Execute.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;


namespace Networking{
	
    public class NetworkOperation : LogEventRequest
	{
        private readonly Action<LogEventResponse> _closure;
		private Action _executeAction;

		public NetworkOperation(Action<LogEventResponse> closure)
		{
			_closure = closure;
		}

		public void Execute(Action executeCompleteAction)
		{
			_executeAction = executeCompleteAction;
			Debug.Log("NetworkOperation ----- Execute ---- currentVersion:: "+OnlineSystemPersistentStore.LastOnlineBackupVersion);
            this.SetEventAttribute("currentVersion", OnlineSystemPersistentStore.LastOnlineBackupVersion);

            Send((response) => _closure(response));
		}

		public void FinishOp()
		{
			// Before Execute has been called there is no action, so FinishOp does nothing.
			if (_executeAction != null) {
				_executeAction();
			}
		}
	}
}
