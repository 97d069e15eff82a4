using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;


namespace GALDELIX.DataIO
{

//----------------------------------------------------==
abstract internal class VK_TcpSocket_BaseServer
{
  #region ============   ВНУТРЕННИЕ КОНСТАНТЫ

  private const int C_CONN_WAITER_MAX_STACK_SIZE = 768 * 1024; // максимальный размер стека для вспомогательных потоков (ожидающие входящих соединений)

  private const int C_MAX_WAITING_CONNECTIONS_TO_ENDPOINT = 1000; // максимальное количество ожидающих соединений

  private const int C_IPPACKET_TTL = 64; // время жизни IP-пакета

  #endregion ================================


  #region ============   ВНУТРЕННИЕ ПЕРЕМЕННЫЕ

  protected volatile bool mv_ListenEnable; // Разрешить входящие соединения

  protected volatile int mv_MaxIPWorkerThreadStackSize = 1024 * 1024; // максимальный размер стека для главных рабочих потоков-обработчиков входящих TCP-IP-соединений
  protected List<Socket> m_ListenSocketsList = new List<Socket>();

  private List<Tuple<Thread, IPEndPoint>> m_WaitTcpConnectionsThreadsList = new List<Tuple<Thread, IPEndPoint>>();

  protected List<Tuple<Thread, VK_TcpSocket_Common>> m_TcpConnectionsWorkers = new List<Tuple<Thread, VK_TcpSocket_Common>>();
  private volatile int m_ActiveListensCnt;
  private volatile int m_ActiveWorkersCnt;
  private Thread m_TcpJoinerThread;

  #endregion ================================

  protected abstract void WorkWithConnectionImpl(VK_TcpSocket_Common ioVKSocket);

  public int ActiveListensCnt
  {
    get
    {
      return m_ActiveListensCnt;
    }
  }

  public int ActiveWorkersCnt
  {
    get
    {
      return m_ActiveWorkersCnt;
    }
  }

  protected virtual void AddMessage(string msg)
  {
  }

  /// <summary> Закрыть&Join рабочих потоков соединений, закрывшихся сами по себе </summary>
  void WorkWithConnectionsThreadsJoinerImpl()
  {
    int conncnt = 0;
    int i;
    do
    {
      try
      {
        conncnt = 0;
        lock (m_TcpConnectionsWorkers)
        {
          for (i = 0; i < m_TcpConnectionsWorkers.Count;)
          {
            // Only workers that are already Stopped are joined, so Join returns at once and
            // holding the lock here does not block other workers.
            if (m_TcpConnectionsWorkers[i].Item1.ThreadState == ThreadState.Stopped)
            {
              m_TcpConnectionsWorkers[i].Item1.Join();
              m_TcpConnectionsWorkers.RemoveAt(i); // удалить из списка завершённый поток
              continue;
            }
            conncnt++;
            i++;
          }
          // The cleaner keeps running while listening is enabled or any worker is not yet Stopped.
          // A finishing worker Pulses it early, and the 5 s timeout rechecks anyway.
          if (mv_ListenEnable || (conncnt != 0))
          {
            Monitor.Wait(m_TcpConnectionsWorkers, 5000);
          }
        }

      }
      // обработка ошибок
      catch (Exception eothr)
      {
        AddMessage(eothr.Message);
      }

    } while (mv_ListenEnable || (conncnt != 0)); // работа в цикле
  }


  void WorkWithConnectionsThreadImpl(object ioSocketObj)
  {
    // The worker registers itself in the list before doing any work, so BeginStop_TcpServer can
    // clear WorkEnable on every connection that has started.
    VK_TcpSocket_Common ioVKSocket = new VK_TcpSocket_Common((Socket)ioSocketObj, false, true);
    Tuple<Thread, VK_TcpSocket_Common> currentThreadWithSocket = new Tuple<Thread, VK_TcpSocket_Common>(
                                                                    Thread.CurrentThread, ioVKSocket);
    Socket ioSocket = (Socket)ioSocketObj;

    // добавить TCP-соединения в список рабочих соединений
    lock (m_TcpConnectionsWorkers)
    {
      m_TcpConnectionsWorkers.Add(currentThreadWithSocket);
    }

    // The increment and the decrement below are not atomic on a volatile field, so
    // ActiveWorkersCnt can drift when workers start and end at the same time.
    m_ActiveWorkersCnt++;

    try
    {
      WorkWithConnectionImpl(ioVKSocket);
    }
    // обработка ошибок
    catch (Exception eIOTcpThr)
    {
      AddMessage(eIOTcpThr.Message);
    }
    finally
    {
      // The socket is always released whether or not the handler threw.
      if (ioSocket.Connected)
      {
        ioSocket.Close();
      }
      else
      {
        ioSocket.Dispose();
      }
      lock (m_TcpConnectionsWorkers)
      {
        // This wakes the cleaner so the finished thread is joined soon. The thread may not be
        // Stopped yet when the Pulse lands, so the cleaner can need one more 5 s round to remove
        // it.
        Monitor.Pulse(m_TcpConnectionsWorkers);
      }
      m_ActiveWorkersCnt--;
    }
  }

  private void WaitConnectionsThreadImpl(object ipEndPoint)
  {
    // добавить список ожидающих потоков нового потока
    lock (m_WaitTcpConnectionsThreadsList)
    {
      m_WaitTcpConnectionsThreadsList.Add(new Tuple<Thread, IPEndPoint>(Thread.CurrentThread, ipEndPoint as IPEndPoint));
    }

    Socket sockListen = null;
    try
    {
      int iterCntdown;
      bool stopThisListen = false;
      do
      {
        iterCntdown = 0;
        bool sockListed = false;
        try
        {
          // On a retry the socket from the last attempt is taken out of the shared list before
          // disposal. Otherwise BeginStop_TcpServer could Close a disposed socket.
          if (sockListen != null)
          {
            lock (m_ListenSocketsList)
            {
              m_ListenSocketsList.Remove(sockListen);
            }

            sockListen.Dispose();
          }

          sockListen = new Socket(((IPEndPoint)ipEndPoint).AddressFamily,
            SocketType.Stream, ProtocolType.IP); // создание объекта канала Socket

          sockListen.Bind((IPEndPoint)ipEndPoint);
          sockListen.Listen(C_MAX_WAITING_CONNECTIONS_TO_ENDPOINT);

          lock (m_ListenSocketsList)
          {
            m_ListenSocketsList.Add(sockListen);
          }
          sockListed = true;

          m_ActiveListensCnt++;
          // Closing the socket from BeginStop_Listen or BeginStop_TcpServer makes Poll or Accept
          // throw. The catch below then enters the retry pause. If mv_ListenEnable is still set
          // and the socket was not removed by BeginStop_Listen, the endpoint is bound again after the pause.
          while (mv_ListenEnable && sockListen.IsBound)
          {
            // если есть входящее соединение
            if (sockListen.Poll(1000000, SelectMode.SelectRead))
            {
              // создать входящее TCP-соединение с потоком его обработки
              Socket sockNew;
              sockNew = sockListen.Accept();
              if (sockNew != null)
              {
                sockNew.NoDelay = true; // для немедленной отправки
                // The TTL is only ever raised to 64, never lowered.
                if (sockNew.Ttl < C_IPPACKET_TTL)
                  sockNew.Ttl = C_IPPACKET_TTL;


                // создать новый рабочий поток TCP/IP-соединения
                Thread WorkThread = new Thread(new ParameterizedThreadStart(WorkWithConnectionsThreadImpl), mv_MaxIPWorkerThreadStackSize);
                // Foreground workers keep the process alive until each connection handler returns.
                WorkThread.IsBackground = false; // не фоновый поток, ждать Join ()
                WorkThread.Start(sockNew); // запуск рабочего потока TCP-соединения
              }
            }

          } // Работа со входящим соединением

          // This is skipped when the loop leaves by an exception, so the count goes up on every
          // successful Listen and is not always brought back down.
          m_ActiveListensCnt--;
        }
        // обработка ошибок
        catch (Exception ewsa)
        {
          AddMessage("Ошибка при инициализации канала для приёма соединений: " + ewsa.Message);
          iterCntdown = 5 * 6;
        }

        lock (m_ListenSocketsList)
        {
          stopThisListen = sockListed && !m_ListenSocketsList.Contains(sockListen);
        }

        // Runs 30 times at 333 ms, about 10 s, after a failed bind or listen. It also runs after a
        // clean accept-loop exit, but the counter is 0 then. A cleared mv_ListenEnable cuts the
        // pause short.
        while ((iterCntdown-- > 0) && mv_ListenEnable && !stopThisListen)
          Thread.Sleep(333); // пауза ~10 секунд перед повторной попыткой
      } while (mv_ListenEnable && !stopThisListen);

    } // ждать соединений

    // обработка ошибок
    catch (Exception ex)
    {
      AddMessage("MainWaitConnection error: " + ex.Message);
    }
    finally
    {
      try
      {
        lock (m_ListenSocketsList)
        {
          m_ListenSocketsList.Remove(sockListen);
        }

        if (sockListen != null)
        {
          if (sockListen.IsBound)
          {
            sockListen.Close();
          }
          sockListen.Dispose();
        }

      }
      catch (Exception ewsa_)
      {
        AddMessage("Ошибка при очистке ресурса: " + ewsa_.Message);
      }
    }
  }

  /// <summary>
  /// Endpoints stay in this list until their thread is Stopped and removed by a CheckStopped call,
  /// whether or not they are bound.
  /// </summary>
  public List< IPEndPoint > GetListenEndPoints()
  {
    List<IPEndPoint> lipep = new List<IPEndPoint>();

    lock (m_WaitTcpConnectionsThreadsList)
    {
      for (int i = 0; i < m_WaitTcpConnectionsThreadsList.Count; i++)
      {
        lipep.Add(m_WaitTcpConnectionsThreadsList[i].Item2);
      }
    }

    return lipep;
  }

  /// <summary>
  /// Each call adds listener threads. The cleaner is created once and recreated only after
  /// CheckStopped_TcpServer has cleared it.
  /// </summary>
  public void StartTcpServer(params IPEndPoint[] listenEndPoints)
  {
    mv_ListenEnable = true; // разрешить входящие соединения

    // запуск foerver-потока ожидания входящих соединений и разбора ожидающих действий
    if (m_TcpJoinerThread == null)
    {
      m_TcpJoinerThread = new Thread(new ThreadStart(WorkWithConnectionsThreadsJoinerImpl), C_CONN_WAITER_MAX_STACK_SIZE);
      m_TcpJoinerThread.IsBackground = false; // не фоновый поток, ждать Join ()
      m_TcpJoinerThread.Start(); // запуск вспомогательного потока
    }

    // запуск потоков ожидания входящих соединений
    for (int i = 0; i < listenEndPoints.Length; i++)
    {
      Thread ListenerThread = new Thread(new ParameterizedThreadStart(WaitConnectionsThreadImpl), C_CONN_WAITER_MAX_STACK_SIZE);
      ListenerThread.IsBackground = false; // не фоновый поток, ждать Join ()
      ListenerThread.Start(listenEndPoints[i]); // вспомогательный поток ожидания соединений
    }
  }

  public virtual void BeginStop_TcpServer()
  {
    mv_ListenEnable = false; // запретить входящие соединения

    lock (m_ListenSocketsList)
    {
      for (int i = 0; i < m_ListenSocketsList.Count; i++)
      {
        m_ListenSocketsList[i].Close();
      }
    }

    lock (m_TcpConnectionsWorkers)
    {
      for (int i = 0; i < m_TcpConnectionsWorkers.Count; i++)
      {
        // This only asks the handlers to stop. They must check WorkEnable themselves, and the stop
        // is complete only after CheckStopped_TcpServer returns true.
        m_TcpConnectionsWorkers[i].Item2.WorkEnable = false;
      }
    }
  }


  /// <summary>
  /// Returns true only when every listener thread and the cleaner thread have Stopped. Stopped
  /// threads are joined and dropped on each call, so poll until it returns true. Worker threads are
  /// not counted here directly; they hold the cleaner alive instead.
  /// </summary>
  public virtual Boolean CheckStopped_TcpServer()
  {
    int ActiveLocalConnections = 0;

    lock (m_WaitTcpConnectionsThreadsList)
    {
      for (int i = 0; i < m_WaitTcpConnectionsThreadsList.Count;) // все слушающие потоки
      {
        ThreadState thrst = m_WaitTcpConnectionsThreadsList[i].Item1.ThreadState;
        switch (thrst)
        {
          case ThreadState.Stopped:
          {
              m_WaitTcpConnectionsThreadsList[i].Item1.Join();
              m_WaitTcpConnectionsThreadsList.RemoveAt(i);
          }
          break;

          default:
          {
            ActiveLocalConnections++;
            i++;
          }
          break;
        }
      }
    }

    if (m_TcpJoinerThread != null)
    {
      if (m_TcpJoinerThread.ThreadState == ThreadState.Stopped)
      {
        m_TcpJoinerThread.Join();
        m_TcpJoinerThread = null;
      }
      else
      {
        ActiveLocalConnections++;
      }
    }

    return ActiveLocalConnections == 0 ? true : false;
  }
  /// <summary> Закрыть какой-либо слушающий порт сервера </summary>
  public void BeginStop_Listen(IPEndPoint endPointToClose)
  {
    // запрет входящих соединений по указанному порту
    lock (m_ListenSocketsList)
    {
      for (int i = 0; i < m_ListenSocketsList.Count; i++)
      {
        // Comparison is by address and port value. With port 0 the bound LocalEndPoint differs
        // from the requested endpoint, so nothing would match.
        if (Equals(m_ListenSocketsList[i].LocalEndPoint, endPointToClose))
        {
          m_ListenSocketsList[i].Close();
          m_ListenSocketsList.RemoveAt(i);
          break;
        }
      }
    }
  }

  /// <summary> Проверка полной остановки какого-либо порта сервера </summary>
  public Boolean CheckStopped_Listen(IPEndPoint endPointToClose)
  {
    // Also returns false when no listener has that endpoint, including one already removed by an
    // earlier call.
    Boolean IsClosed = false;

    // ожидание остановки входящего порта и закрытие его потоков
    lock (m_WaitTcpConnectionsThreadsList)
    {
      for (int i = 0; i < m_WaitTcpConnectionsThreadsList.Count; i++)
      {
        // This compares references. endPointToClose must be the same object that was passed to
        // StartTcpServer or returned by GetListenEndPoints.
        if (m_WaitTcpConnectionsThreadsList[i].Item2 == endPointToClose)
        {
          // проверка состояния закрывающегося потока
          IsClosed = m_WaitTcpConnectionsThreadsList[i].Item1.ThreadState == ThreadState.Stopped;

          if (!IsClosed)
            break;

          m_WaitTcpConnectionsThreadsList[i].Item1.Join();
          m_WaitTcpConnectionsThreadsList.RemoveAt(i);
          break;
        }
      }
    }

    return IsClosed;
  }
}
} // GALDELIX.DataIO
