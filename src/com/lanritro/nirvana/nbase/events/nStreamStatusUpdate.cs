using System;
using System.Collections.Generic;
using com.lanritro.foundation.io;

namespace com.lanritro.nirvana.nbase.events
{
  /// <summary>
  /// Stream and group status change; which fields follow the action code depends on that code.
  /// </summary>
  public class nStreamStatusUpdate : nEvent
  {
    public const int sStreamAdded = 1;
    public const int sStreamDeleted = 2;
    public const int sGroupAdded = 11;
    public const int sGroupDeleted = 12;
    public const int sGroupRemoved = 13;
    public const int sGroupInserted = 14;
    public const int sDataGroupMapping = 30;
    private int myAction;
    private nDataGroup myGroup;
    private long myGroupID;
    private String myStreamId;
    private String mySubject;
    // Data mapping
    private long[] myIds;
    private String[] myNames;
    private bool serverInduced = false;
    private bool _isAdmin = false;

    public nStreamStatusUpdate() : base(nEventFactory.DATA_GROUP_UPDATE)
    {
    }

    public nStreamStatusUpdate(int action, long groupName, String streamId, String subject) : base(nEventFactory.DATA_GROUP_UPDATE)
    {
        this.myAction = action;
        this.mySubject = subject;
        this.myStreamId = streamId;
        this.myGroupID = groupName;
        serverInduced = false;
    }

    public nStreamStatusUpdate(int action, nDataGroup groupId, String subject) : base(nEventFactory.DATA_GROUP_UPDATE)
    {
        this.myAction = action;
        this.mySubject = subject;
        this.myGroup = groupId;
        serverInduced = false;
    }

    /**
     * Used to create a mapping between RealmIDs and RealmNames so that the driver can use the IDs internally or present them to external systems as names if required
     *
     * @param ids {@link Long[]} The realm ids in the system that the driver is connected to
     * @param names {@link String[]} The realm names in the system that the driver is connected to
     */
    public nStreamStatusUpdate(long[] ids, String[] names) : this()
    {
      myAction = sDataGroupMapping;
      myIds = ids;
      myNames = names;
      serverInduced = false;
    }

    public void setServerInduced(bool flag)
    {
      serverInduced = flag;
    }

    public bool wasServerInduced()
    {
      return serverInduced;
    }

    /**
     * Get the stream ID of this event
     * @return {@link String} the stream ID
     */
    public virtual String getStreamId()
    {
        return myStreamId;
    }

    /**
    * Set the stream ID of this event
    * @param streamId {@link String} the new stream ID
    */
    public virtual void setStreamId(String streamId)
    {
        myStreamId = streamId;
    }

    /**
    * Get the Group of this event
    * @return {@link nDataGroup} the group
    */
    public virtual nDataGroup getGroup()
    {
        return myGroup;
    }

    /**
    * Set the group of this event
    * @param groupId {@link nDataGroup} the new group
    */
    public virtual void setGroup(nDataGroup groupId)
    {
        myGroup = groupId;
    }

    /**
    * Get the subject of this event
    * @return {@link String} the subject
    */
    public virtual String getSubject()
    {
        return mySubject;
    }

    /**
    * Set the stream subject of this event
    * @param subject {@link String} the new stream subject
    */
    public virtual void setSubject(String subject)
    {
        mySubject = subject;
    }

    /**
     * Get the action of this event
     * @return {@link int} the action
     */
    public virtual int getAction()
    {
        return myAction;
    }

    /**
     * Get the groupID of this event
     * @return {@link long} the group id
     */
    public virtual long getGroupID()
    {
        return myGroupID;
    }

    /**
     * Set the action of this event
     * @param action {@link int} the new action
     */
    public virtual void setAction(int action)
    {
        myAction = action;
    }

    /**
     * If this event denotes a realm/data group data mapping this function will provide the IDs
     *
     * @return {@link Long[]} the Server side IDs
     */
    public virtual long[] getIDs()
    {
      return myIds;
    }

    /**
     * If this event denotes a realm/data group data mapping this function will provide the names
     *
     * @return {@link String[]} the private names that correspond to the IDs
     */
    public virtual String[] getNames()
    {
      return myNames;
    }

    public void setAdmin(bool admin)
    {
      _isAdmin = admin;
    }

    public bool isAdmin()
    {
      return _isAdmin;
    }

    /// <summary>
    /// The layout depends on the action. A mapping writes count, id/name pairs and then stops.
    /// Group add and delete write the group. Every other action writes the stream id and a flag
    /// byte. Except for the mapping, the subject and group id always come last.
    /// </summary>
    public override void performWrite(fEventOutputStream oos)
    {
       oos.writeInt(myAction);
      if (myAction == sDataGroupMapping)
      {
        // The names array is indexed with the ids count, so it must be at least as long as the ids
        // array.
        oos.writeInt(myIds.Length);
        for (int i = 0; i < myIds.Length; i++)
        {
          oos.writeLong(myIds[i]);
          oos.writeString(myNames[i]);
        }
        return;
      }
      else
      {
        if (myAction == sGroupAdded || myAction == sGroupDeleted)
        {
          myGroup.writeExternal(oos);
        }
        else
        {
          oos.writeString(myStreamId);
          // Bit 1 means server induced and bit 2 means admin.
          byte bools = 0;
          if (serverInduced)
          {
            bools = 1;
          }
          if (_isAdmin)
          {
            bools += 2;
          }
          oos.writeByte(bools);
        }
      }

      oos.writeString(mySubject);
      oos.writeLong(myGroupID);
    }

    /// <summary>
    /// Must branch on the action exactly as performWrite does, or every field after it is misread.
    /// </summary>
    public override void performRead(fEventInputStream ois)
    {
      myAction = ois.readInt();
      if (myAction == sDataGroupMapping)
      {
        int idLen = ois.readInt();
        // A negative count is rejected; zero gives empty arrays.
        if (idLen < 0)
        {
          throw new System.IO.IOException("Invalid data group mapping length: " + idLen);
        }
        List<long> ids = new List<long>();
        List<String> names = new List<String>();
        for (int i = 0; i < idLen; i++)
        {
          ids.Add(ois.readLong());
          names.Add(ois.readString());
        }
        myIds = ids.ToArray();
        myNames = names.ToArray();
        return;
      }
      else
      {
        if (myAction == sGroupAdded || myAction == sGroupDeleted)
        {
          // Only added and deleted build a group; removed and inserted take the stream id path.
          myGroup = new nDataGroup();
          myGroup.readExternal(ois);
        }
        else
        {
          myStreamId = ois.readString();
          byte bools = ois.readByte();
          if ((bools & 1) != 0)
          {
            serverInduced = true;
          }
          if ((bools & 2) != 0)
          {
            _isAdmin = true;
          }
        }
      }

      mySubject = ois.readString();
      myGroupID = ois.readLong();
    }

    public override nEvent createInstance()
    {
		return new nStreamStatusUpdate();
    }
  }
}
