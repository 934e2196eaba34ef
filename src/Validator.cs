/*
 * Singleton composite check that runs its IVerfy steps in the order they were added and stops at
 * the first failure. Callers Clear the list, Add their steps, then call Verify. Because one
 * instance is shared, the list holds whatever the most recent caller added.
 */
using System.Collections.Generic;

namespace DALLALIN.RMS.LicenseKey
{
    class Validator : IVerfy
    {
        private static Validator _instance;

        private List<IVerfy> _validators;

        private static object _syncObject = new object();

        public static Validator Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new Validator();
                        }
                    }
                }

                return _instance;
            }
        }

        private Validator()
        {
            _validators = new List<IVerfy>();
        }

        public void Add(IVerfy validator)
        {
            _validators.Add(validator);
        }

        public void Clear()
        {
            _validators.Clear();
        }

        public VerfyStatus Verify(LicenseDTO dto)
        {
            VerfyStatus status;
            // The failing step's status is returned unchanged, so its message reaches the caller;
            // an empty list yields Success.
            for (int i = 0; i < _validators.Count; i++)
            {
                status = _validators[i].Verify(dto);
                if (!status.Status)
                {
                    return status;
                }
            }

            return VerfyStatus.Success;
        }
    }
}
