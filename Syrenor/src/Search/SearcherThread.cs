/*
 * Runs one search on a dedicated background thread and reports the outcome through events. Each
 * constructor stores the searcher and the search parameters and creates the worker thread without
 * starting it. Start launches SearchDocument, which calls the searcher and then raises
 * SearchFinished or ErrorOccured on the worker thread itself. Result and Error are written by that
 * thread, so callers read them after Join returns or from inside a handler. SearchFinishEventArgs
 * and ErrorOccurEventArgs carry the parameters together with the hits or the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Syrenor.Search
{
    /// <summary>
    /// 检索线程
    /// </summary>
    class SearcherThread
    {
        private ISearcher _searcher;
        private SearchInfo _info;
        private Hits _result;
        private Exception _error;
        private Thread _thread;
        /// <summary>
        /// Handler lists kept in fields by the explicit event accessors below, so that
        /// SearchDocument can invoke them directly; null while no handler is attached.
        /// </summary>
        private EventHandler _finishEvent;
        private EventHandler _errorEvent;

        /// <summary>
        /// 检索完成事件
        /// </summary>
        public event EventHandler SearchFinished
        {
            // Delegate.Combine and Delegate.Remove return a new multicast delegate, so adding or
            // removing a handler replaces the stored field rather than changing the old list.
            add { _finishEvent = (EventHandler)(Delegate.Combine(_finishEvent, value)); }
            remove { _finishEvent = (EventHandler)(Delegate.Remove(_finishEvent, value)); }
        }

        /// <summary>
        /// 出错发生时事件
        /// </summary>
        public event EventHandler ErrorOccured
        {
            add { _errorEvent = (EventHandler)(Delegate.Combine(_errorEvent, value)); }
            remove { _errorEvent = (EventHandler)(Delegate.Remove(_errorEvent, value)); }
        }

        /// <summary>
        /// 检索结果
        /// </summary>
        public Hits Result
        {
            // Null until the search returns; it stays null if the search throws.
            get { return _result; }
        }

        /// <summary>
        /// 错误提示
        /// </summary>
        public Exception Error
        {
            get { return _error; }
        }

        /// <summary>
        /// 搜索器
        /// </summary>
        public ISearcher Searcher
        {
            get { return _searcher; }
        }

        /// <summary>
        /// 构造方法
        /// 完整构造
        /// </summary>
        /// <param name="searcher">搜索器</param>
        /// <param name="query">查询词</param>
        /// <param name="scorer">结果评分器</param>
        /// <param name="filter">结果过滤器</param>
        /// <param name="sorter">结果排序器</param>
        /// <param name="resultCount">总计返回数</param>
        public SearcherThread(ISearcher searcher, Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            // The five-argument constructor passes -1 here as the ResultCount, and SearchDocument
            // then calls the Search overload that takes no count.
            _info = new SearchInfo(query, scorer, filter, sorter, resultCount);
            _searcher = searcher;
            _result = null;
            _error = null;
            _thread = new Thread(new ThreadStart(this.SearchDocument));
            // A background thread does not keep the process alive, so a search still running when
            // all foreground threads end is stopped along with the process.
            _thread.IsBackground = true;
        }
        /// <summary>
        /// 构造方法
        /// 可以忽略总结果数
        /// </summary>
        /// <param name="searcher">搜索器</param>
        /// <param name="query">查询词</param>
        /// <param name="scorer">结果评分器</param>
        /// <param name="filter">结果过滤器</param>
        /// <param name="sorter">结果排序器</param>
        public SearcherThread(ISearcher searcher, Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
            : this(searcher, query, scorer, filter, sorter, -1) 
        { }

        /// <summary>
        /// 构造方法
        /// 完整构造
        /// </summary>
        /// <param name="searcher">搜索器</param>
        /// <param name="info">搜索参数</param>
        public SearcherThread(ISearcher searcher, SearchInfo info)
        {
            _info = info;
            _searcher = searcher;
            _result = null;
            _error = null;
            _thread = new Thread(new ThreadStart(this.SearchDocument));
            _thread.IsBackground = true;
        }

        /// <summary>
        /// 启动新线程
        /// </summary>
        public void Start()
        {
            // A Thread can be started only once, and a second Start throws ThreadStateException,
            // so each SearcherThread runs a single search.
            _thread.Start();
        }

       /// <summary>
       /// 阻塞等待搜索完成
       /// </summary>
        public void Join()
        {
            // Blocks the caller until SearchDocument returns. Because the handlers run on the
            // worker thread, this also waits for them.
            _thread.Join();
        }

        /// <summary>
        /// 终止搜索线程
        /// </summary>
        public void Abort()
        {
            _thread.Abort();
        }

        /// <summary>
        /// 执行搜索的回调函数
        /// </summary>
        private void SearchDocument()
        {
            try
            {
                if (_searcher != null)
                {
                    // A ResultCount of -1 selects the Search overload without a count; any other
                    // value, such as 50, is passed through as the count.
                    if (_info.ResultCount == -1)
                        _result = _searcher.Search(_info.Query, _info.Scorer, _info.Filter, _info.Sorter);
                    else
                        _result = _searcher.Search(_info.Query, _info.Scorer, _info.Filter, _info.Sorter, _info.ResultCount);
                    // _result is assigned before the event is raised, so handlers see the same
                    // hits through the event arguments and through the Result property. An
                    // exception thrown by a handler here is caught below and reported through
                    // ErrorOccured.
                    if(_finishEvent != null)
                        _finishEvent(this, new SearchFinishEventArgs(_info, _result));
                }
                else
                {
                    // With no searcher, handlers receive a NullReferenceException built here, but
                    // _error is not assigned, so the Error property stays null in this case.
                    if (_errorEvent != null)
                        _errorEvent(this, new ErrorOccurEventArgs(_info, new NullReferenceException("Searcher is null")));
                }
            }
            catch (Exception er)
            {
                // Stored before the handlers run, so code that reads Error after Join sees the
                // exception even when no handler is attached.
                _error = er;
                if (_errorEvent != null)
                    _errorEvent(this, new ErrorOccurEventArgs(_info, er));
            }
        }
    }

    /// <summary>
    /// 搜索完成回掉函数参数类
    /// </summary>
    class SearchFinishEventArgs : EventArgs
    {
        private SearchInfo _info;
        private Hits _result; 

        public SearchFinishEventArgs(SearchInfo info, Hits result)
        {
            _info = info;
            _result = result;
        }

        /// <summary>
        /// 搜索参数
        /// </summary>
        public SearchInfo SearchInfo
        {
            get { return _info; }
        }

        /// <summary>
        /// 搜索结果
        /// </summary>
        public Hits Result
        {
            get { return _result; }
        }
    }

    /// <summary>
    /// 错误发生时回掉函数参数类
    /// </summary>
    class ErrorOccurEventArgs : EventArgs
    {
        private SearchInfo _info;
        private Exception _error;

        public ErrorOccurEventArgs(SearchInfo info, Exception error)
        {
            _info = info;
            _error = error;
        }

         /// <summary>
        /// 搜索参数
        /// </summary>
        public SearchInfo SearchInfo
        {
            get { return _info; }
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        public Exception Error
        {
            get { return _error; }
        }
    }
}
