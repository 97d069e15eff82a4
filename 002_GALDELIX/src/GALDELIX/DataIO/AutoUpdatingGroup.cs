using System;
using System.Collections.Generic;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Класс внутри slave, группа автоопроса ПЛК.
    /// </summary>
    /// <created>24.10.2024</created>
    /// <changed>01.12.2024</changed>
    internal class AutoUpdatingGroup
    {
        /// <summary>
        /// Управление разрешением передачи в высоко-приоритетную задачу.
        /// </summary>
        internal readonly Boolean EnableFastHPTaskWhenReading;
        /// <summary>
        /// Разрешение автообновления группы.
        /// </summary>
        internal volatile Boolean mv_UpdateEnabled;
        /// <summary>
        /// Имя группы.
        /// </summary>
        public readonly String Name;
        /// <summary>
        /// Тик последнего начала обновления.
        /// </summary>
        public Int64 LastBeginUpdateTick_MS;

		/// <summary>
		/// Тик последнего обновления (если были проблемы с передачей - не обновится).
		/// </summary>
		public Int64 LastUpdatedTick_MS;

		/// <summary>
		/// Количество мс до следующего обновления (гипотетически).
		/// </summary>
		public Int64 TickToNextUpdate_MS;

		/// <summary>
		/// Group is used in trends.
		/// </summary>
		protected readonly Boolean m_UsedInTrends;

		/// <summary>
		/// Group is used in data tables.
		/// </summary>
		protected readonly Boolean m_UsedInDataTable;

		/// <summary>
		/// Result of last transaction of the group.
		/// </summary>
		protected TransactionResult m_LastTransactionResult;

		/// <summary>
		/// Время последнего обновления.
		/// </summary>
		public DateTime LastUpdatedEndTime;

		/// <summary>
		/// Update period in milliseconds.
		/// </summary>
        public volatile Int32 UpdatePeriod_MS = 5000;

        /// <summary>
        /// Variables list.
        /// </summary>
        protected List<ASlaveVariable> m_VariablesList = new List<ASlaveVariable>();

        /// <summary>
        /// Конструктор автоопроса.
        /// </summary>
        /// <param name="name">Название группы.</param>
        /// <param name="_EnableHPTaskWhenReading">Разрешить/запретить передачу.</param>
		/// <param name="usedInDataTable">Group is used in data tables.</param>
		/// <param name="usedInTrends">Group is used in trends.</param>
		public AutoUpdatingGroup(String name, Boolean _EnableHPTaskWhenReading, Boolean usedInDataTable, Boolean usedInTrends)
		{
			this.Name = name;
			EnableFastHPTaskWhenReading = _EnableHPTaskWhenReading;
			m_UsedInTrends = usedInTrends;
			m_UsedInDataTable = usedInDataTable;
			// Groups used in a data table or in trends start with cyclic update off; only groups
			// used in neither start enabled.
			this.mv_UpdateEnabled = !m_UsedInDataTable && !m_UsedInTrends;
		}

		/// <summary>
		/// Group is enabled for update cyclically.
		/// </summary>
		public Boolean UpdateEnabled
		{
			get
			{
				return this.mv_UpdateEnabled;
			}
			set
			{
				this.mv_UpdateEnabled = value;
			}
		}

		/// <summary>
		/// Reset transaction status for all variables
		/// </summary>
		public void Reset()
		{
			for (Int32 index = 0; index < m_VariablesList.Count; index++)
			{
				m_VariablesList[index].Reset();
			}
		}

		/// <summary>
		/// Variables array.
		/// </summary>
		public List<ASlaveVariable> VariablesList
        {
            get { return m_VariablesList; }
        }

        /// <summary>
        /// Количество переменных, доступных для авто-обновления.
        /// </summary>
        public Int32 EnabledVarsToAutoUpdateCnt
		{
			get
			{
                Int32 res = 0;
                // Variables without AutoUpdateOptions are not counted.
                for (Int32 index = 0; index < m_VariablesList.Count; index++)
                {
					if (
						m_VariablesList[index].AutoUpdateOptions != null &&
						m_VariablesList[index].AutoUpdateOptions.AutoUpdateEnabled
						)
					{
						res++;
					}
                }
				return res;
			}
		}

		/// <summary>
		/// Result of transaction for all slaves variables.
		/// </summary>
		public TransactionResult LastTransactionResult
		{
			get
			{
				return m_LastTransactionResult;
			}
			set
			{
				m_LastTransactionResult = value;
				// Setting the group result copies it to every variable, so each variable's own
				// result is overwritten.
				for (Int32 index = 0; index < m_VariablesList.Count; index++)
				{
					m_VariablesList[index].LastTransactionResult = value;
				}
			}
		}

		/// <summary>
		/// Adding variable and its copy with update data to the list.
		/// </summary>
		/// <param name="newVar">New variable.</param>
		/// <param name="newFormat">Format string.</param>
		public void AddContainer(ASlaveVariable newVar, String newFormat)
		{
			// Variables without AutoUpdateOptions are skipped silently.
			if (newVar != null && newVar.AutoUpdateOptions != null)
			{
				// The group keeps a copy, so later changes made here do not touch the caller's
				// variable.
				ASlaveVariable dataContainer = newVar.GetVariableCopy();
				dataContainer.AutoUpdateOptions.SetHash32(this.Name);
				// Copies are read-only containers: reading is forced on and writing off.
				dataContainer.CanRead = true;
				dataContainer.CanWrite = false;
				if (!String.IsNullOrEmpty(newFormat))
				{
					dataContainer.FormatStr = newFormat;
				}
				// The copy takes the group enable state at the time it is added; later changes to
				// UpdateEnabled do not reach copies already added.
				dataContainer.AutoUpdateOptions.AutoUpdateEnabled = this.mv_UpdateEnabled; 
				m_VariablesList.Add(dataContainer);
			}
		}

		/// <summary>
		/// Get variable reference by short variable name.
		/// </summary>
		/// <param name="shortName">Short variable name.</param>
		/// <returns>Variable reference.</returns>
		public ASlaveVariable GetVariableRefByShortName(String shortName)
		{
			ASlaveVariable res = null;
            for (Int32 i = 0; i < m_VariablesList.Count; i++)
            {
                // Returns the first match or null; this assumes every stored variable has
                // AutoUpdateOptions, which AddContainer guarantees.
                if (shortName == m_VariablesList[i].AutoUpdateOptions.ShortName)
                {
                    res = m_VariablesList[i];
                    break;
                }
            }
			return res;
		}
	}
}
