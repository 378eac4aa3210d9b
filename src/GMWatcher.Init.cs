using System;

using GoldMine;

namespace GMTray
{
    sealed partial class GMWatcher
    {
        /// <summary>
        /// Attaches the four client objects and subscribes the record and shutdown handlers.
        /// Unless bReattach is set, objects that are all attached already are kept. Returns false,
        /// leaving the objects null, when the client can't be attached.
        /// </summary>
        private static bool InitGMObjects(bool bReattach)
        {
            if (!bReattach && m_GMData != null && m_UI != null && m_GMSE != null && m_RO != null)
                return true;

            try
            {
                m_GMData = new GoldMineDataClass();
                m_UI = new UIClass();
                m_GMSE = new GMSystemEventsClass();
                m_RO = new RecObjClass();

                m_GMSE.GoldMineShutDown += m_GMSE_GoldMineShutDown;
                m_RO.RecordObjectHasChanged += m_RO_RecordObjectHasChanged;
                m_RO.RecordFieldHasUpdated += m_RO_RecordFieldHasUpdated;

                // A newly attached client has its own current record, so IsGMRunning asks for it.
                sAccNo = string.Empty;
                isSettingAccNo = false;
                return true;
            }
            catch (Exception)
            {
                m_GMSE_GoldMineShutDown();
                return false;
            }
        }
    }
}
