/*
 * Orders received heartbeats by heartbeat number in a priority queue, lowest number first, and
 * ignores a heartbeat whose number is already queued. GetNextHeartbeats drains everything up to a
 * wanted number, while TryFirst and Dequeue let offline mode take the front heartbeat without one.
 */
using System.Collections.Generic;
using Priority_Queue;

namespace RALRENOR.OptNet {

public class NetHeartbeatQueue {
    
    private SimplePriorityQueue<NetHeartbeat, int> m_queue 
        = new SimplePriorityQueue<NetHeartbeat, int>();
	
    private List<NetHeartbeat> m_reusableHeartbeatList 
        = new List<NetHeartbeat>(32);
    
    public NetHeartbeatQueue() {
    }

    /// <summary>
    /// Scans the whole queue on each add. The first heartbeat with a given number is kept, and
    /// later ones with that number are dropped.
    /// </summary>
    public void AddHeartbeat(NetHeartbeat heartbeat) {
        NetHeartbeat frontHeartbeat;
        bool heartbeatInQueue = false;
        foreach(NetHeartbeat queuedHeartbeat in m_queue) {
            if(queuedHeartbeat.HeartbeatNumber == heartbeat.HeartbeatNumber) {
                heartbeatInQueue = true;
                break;
            }
        }

        if(!heartbeatInQueue) {
            m_queue.Enqueue(heartbeat, heartbeat.HeartbeatNumber);
        }
    }

    /// <summary>
    /// Dequeues, in ascending order, every heartbeat numbered at or below heartbeatWanted,
    /// including late ones. Example: queue 4, 5, 7 with wanted 5 returns 4 and 5 and leaves 7. The
    /// returned list is reused and cleared on the next call.
    /// </summary>
    public List<NetHeartbeat> GetNextHeartbeats(int heartbeatWanted) {
        m_reusableHeartbeatList.Clear();

        if(m_queue.Count <= 0) {
            return m_reusableHeartbeatList;
        }

        NetHeartbeat frontHeartbeat;
            while(m_queue.TryFirst(out frontHeartbeat)) {
            
            if(frontHeartbeat.HeartbeatNumber <= heartbeatWanted) {
                m_reusableHeartbeatList.Add(m_queue.Dequeue());
            } else {
                break;
            }
        }
        return m_reusableHeartbeatList;
    }

    public int Count {
        get {
            return m_queue.Count;
        }
    }

    public int FrontHeartbeatNumber {
        get {
            NetHeartbeat heartbeat;
            if(m_queue.TryFirst(out heartbeat)) {
                return heartbeat.HeartbeatNumber;
            }
            // -1 means the queue is empty.
            return -1;
        }
    }

    public string DebugQueueToString() {
        string str = "[";
        using(IEnumerator<NetHeartbeat> it = m_queue.GetEnumerator()) {
            bool first = true;
            while(it.MoveNext()) {
                if(!first) {
                    str += ",";
                }
                first = false;

                str += it.Current.HeartbeatNumber;
            }
        }
        str += "]";
        return str;
    }
    
    // Exposed for offline mode: allow the heartbeat to be pulled off the queue without a heartbeat number
    public bool TryFirst(out NetHeartbeat heartbeat) {
        return m_queue.TryFirst(out heartbeat);
    }
    
    // Exposed for offline mode: allow the heartbeat to be pulled off the queue without a heartbeat number
    public NetHeartbeat Dequeue() {
        return m_queue.Dequeue();
    }
    
    /// <summary>
    /// Removes the heartbeats without calling FreeNetDataObjects on them.
    /// </summary>
    public void Clear() {
        m_queue.Clear();
    }
}

} // namespace RALRENOR.OptNet
