/*
 * Template for the service classes. Invoke opens a DBAccess and calls the subclass's InnerInvoke
 * inside a catch-all, then writes the log and disposes DBAccess whether or not it failed.
 * Subclasses fetch their inputs through OnInvokePrepared and pass results to OnInvokeCompleted. In
 * both, an event subscriber, if present, replaces the PrepareWorking or CompleteWorking default.
 */
using System;
using System.Threading.Tasks;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Business;
using JALVINO.Mall.Service.Model;

namespace JALVINO.Mall.Service.Service
{
    public abstract class MServiceBase
    {
        protected ULog _log;

        protected DBAccess _business;

        public event Func<object, object> InvokePrepared;

        public event Func<object, bool> InvokeCompleted;

        public virtual string UrlAddress { get { return string.Empty; } }

        public bool IsDBInit { get { return !string.IsNullOrEmpty(MSConfig.Settings["DBServer"]); } }

        /// <summary>
        /// CreateObject is virtual and runs here, before any derived constructor body, so overrides
        /// may replace _log but cannot rely on fields that derived constructors set.
        /// </summary>
        public MServiceBase()
        {
            _log = new ULog();
            CreateObject();
        }

        protected virtual void CreateObject()
        {

        }

        public MInvokeResult Invoke(object argument)
        {
            // Created only when null, yet disposed after every call in the finally block.
            if (_business == null) _business = new DBAccess();
            _log.AppendDTLine("=========={0}==========", this.GetType().Name);
            try
            {
                return InnerInvoke(argument);
            }
            catch (Exception ex)
            {
                _log.AppendDTLine(ex.Message);
                _log.Error(ex);
                // An exception becomes a result holding only the exception message.
                return new MInvokeResult { Message = ex.Message };
            }
            finally
            {
                _log.AppendDTLine("==========END=========={0}", Environment.NewLine);
                _log.Write();
                _business.Dispose();
            }
        }

        /// <summary>
        /// 异步执行
        /// </summary>
        /// <param name="argument"></param>
        public void BeginInvoke(object argument)
        {
            // Runs Invoke on a thread-pool task and discards the MInvokeResult.
            Task.Factory.StartNew(() =>
            {
                this.Invoke(argument);
            });
        }

        protected virtual MInvokeResult InnerInvoke(object argument)
        {
            return null;
        }

        protected virtual object OnInvokePrepared(object argument)
        {
            // With several subscribers, the multicast delegate returns the last handler's value.
            if (InvokePrepared != null)
            {
                return InvokePrepared(argument);
            }
            return PrepareWorking(argument);
        }

        protected virtual bool OnInvokeCompleted(object argument)
        {
            if (InvokeCompleted != null)
            {
                return InvokeCompleted(argument);
            }
            return CompleteWorking(argument);
        }

        protected virtual object PrepareWorking(object argument)
        {
            return null;
        }

        protected virtual bool CompleteWorking(object argument)
        {
            return true;
        }
    }
}
