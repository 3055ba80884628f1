/*
 * Turns incoming cash register records into Pantheon cash register rows and inserts them in
 * batches. InsertCashRegistersAsync decrypts the data link into a connection string that every
 * repository here uses. _transformCashRegisters then skips registers already stored, records
 * unknown document types and validation failures in one DataTransferResponse, and builds each new
 * register with its payment items and invoice links. CheckIntegrityOfReceivedData queries the
 * stored invoices for the transformed registers before the insert. The same response object
 * collects every message and is returned to the caller.
 */
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon
{
    public class CashRegisterManager
    {
        public async Task<DataTransferResponse> InsertCashRegistersAsync(string dataLink, IEnumerable<Rc_tRA_CashReg> cashRegisters)
        {
            // Decryption must come first, because transformation, the integrity check and the
            // insert all open repositories with the resulting connection string.
            var connectionString = _decryptDataLink(dataLink);
            var transformationData = await _transformCashRegisters(connectionString, cashRegisters);

            await CheckIntegrityOfReceivedData(transformationData, connectionString);

            PantheonCashRegisterRepository cashRegisterRepository = new PantheonCashRegisterRepository(connectionString);


            int crResults = 0;
            // Inserts run in slices of 10. For example, 23 registers give Skip 0/Take 10, Skip
            // 10/Take 10 and Skip 20/Take 3. Skip 30 then yields an empty list and ends the loop.
            // With no registers the loop never runs and crResults stays 0.
            int cashRegisterBatchSize = 10;
            int processedRegisters = 0;
            var registersToBeProcessed = transformationData.CashRegisters.Skip(processedRegisters).Take(cashRegisterBatchSize).ToList();

            while (registersToBeProcessed.Any())
            {
                var currentCrResult = await cashRegisterRepository.InsertCashRegisters(registersToBeProcessed);
                crResults += currentCrResult;

                // The offset advances by the batch size, not by the slice's count. Only the last
                // slice can be shorter, and the next Skip then passes the end.
                processedRegisters += cashRegisterBatchSize;
                registersToBeProcessed = transformationData.CashRegisters.Skip(processedRegisters).Take(cashRegisterBatchSize).ToList();
            }

            // The per-batch insert results are summed, so a negative total adds one fatal message
            // with id 0. The response is still returned with any earlier messages.
            if (crResults < 0)
            {
                transformationData.TransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING CASH REGISTERS!");
            }

            return transformationData.TransferResponse;
        }


        /// <summary>
        /// Runs one CheckIfInvoicesExist query per transformed register. It uses the acKey values
        /// of that register's invoice links, which _transformCashRegisters built with
        /// GenerateMoveKeyDirect.
        /// </summary>
        private async Task CheckIntegrityOfReceivedData(CashRegistersTransformationData cashRegisters, string connectionString)
        {
            PantheonInvoiceRepository iRepo = new PantheonInvoiceRepository(connectionString);

            foreach (var cr in cashRegisters.CashRegisters)
            {
                // Check if invoices exist on PA side...
                string[] invoiceKeys = cr.Invoices.Select(i => i.acKey).ToArray();
                var storedInvoiceKeys = await iRepo.CheckIfInvoicesExist(invoiceKeys);
                // Except keeps the keys sent but not returned as stored, which are the missing
                // invoices. Being a set operation, it also drops duplicate keys.
                var difference = invoiceKeys.Except(storedInvoiceKeys);

               
                foreach (var inv in cr.Invoices)
                {

                }
            }
        }


        private string _decryptDataLink(string dataLink)
        {
            // A new encryptor is created on every call.
            return Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);
        }


        /// <summary>
        /// Builds the insertable registers and the response in one pass. Each incoming register
        /// ends in one of four ways: skipped because it exists, reported as an unknown document
        /// type, reported as failing validation, or added to the result.
        /// </summary>
        private async Task<CashRegistersTransformationData> _transformCashRegisters(string connectionString, IEnumerable<Rc_tRA_CashReg> rcCashRegisters)
        {
            CashRegistersTransformationData cashRegistersTransformationData = new CashRegistersTransformationData();
            cashRegistersTransformationData.TransferResponse = new DataTransferResponse();

            // : : : Get all Cash registers : : :
            var rcCashRegistersDict = rcCashRegisters.ToDictionary(cri => PantheonKeyHelper.GenerateCashRegisterKey(cri.JournalId, cri.EndUts, cri.AcDocType), cri => cri);

            PantheonCashRegisterRepository cashRegisterRepository = new PantheonCashRegisterRepository(connectionString);
            PantheonDocTypeRepository pantheonDocTypeRepository = new PantheonDocTypeRepository(connectionString);
            PantheonClerkRepository repo = new PantheonClerkRepository(connectionString);

            // The dictionary built above throws ArgumentException if two incoming registers share
            // JournalId, EndUts and AcDocType. The keys sent here are therefore unique, and one
            // query fetches every matching register already stored.
            var existingPantheonCashRegisters = await cashRegisterRepository.GetCashRegistersByKeys(rcCashRegistersDict.Keys.ToList());
            var existingPantheonCashRegistersDict = existingPantheonCashRegisters.ToDictionary(pcr => pcr.acKey, pcr => pcr);

            // Check all existing docTypes for the cash register
            var paDocTypesDb = await pantheonDocTypeRepository.GetDocTypesByKeys(rcCashRegisters.Select(cr => cr.AcDocType));
            List<tPA_SetDocType_Db> paDocTypes = paDocTypesDb.Distinct().ToList(); // !!!!!! If there are 2 docTypes with same key in PA's SetDocType
            var existingPantheonDocTypes = paDocTypes.ToDictionary(pdt => pdt.acDocType, pdt => true); // O(1) retrieval

            // One current user id, cast to int, becomes anClerk on every register built in this
            // call.
            int anUserId = (int)await repo.GetCurrentUserId();

            // : : : MAP ALL REQUIRED FIELDS : : :
            List<tHE_CashReg_Db> resultingCashRegisters = new List<tHE_CashReg_Db>();
            foreach (var rcCashRegisterPair in rcCashRegistersDict)
            {
                Rc_tRA_CashReg rcCashRegister = rcCashRegisterPair.Value;
                string generatedKey = rcCashRegisterPair.Key;


                tPA_SetDocType_Db paDocType = null;


                // A register whose generated key is already stored gets no message and is simply
                // left out of the result.
                if (!existingPantheonCashRegistersDict.ContainsKey(generatedKey))
                {
                    if (!existingPantheonDocTypes.ContainsKey(rcCashRegisterPair.Value.AcDocType))
                    {
                        // The error is keyed by the register's JournalId so the caller can tie it
                        // to the source record.
                        cashRegistersTransformationData.TransferResponse.AddErrorMessage(rcCashRegister.JournalId, String.Format("Unknown acDocType on the PA side: {0}", rcCashRegister.AcDocType));
                    }
                    else
                    {
                        // The dictionary check above guarantees a match, so First cannot throw
                        // here. The doc type supplies the department and currency.
                        paDocType = paDocTypes.First(d => d.acDocType == rcCashRegisterPair.Value.AcDocType);

                        // : : : Cash registers are not existing in PA so Insert them : : :


                        tHE_CashReg_Db pantheonCashRegister = new tHE_CashReg_Db
                        {
                            acKey = generatedKey,
                            acDocType = rcCashRegister.AcDocType,
                            acType = "P", // Paragon - nije validan racun 
                            adDate = rcCashRegister.EndUts.Date,
                            acSubject = null,
                            acDept = paDocType.acDept,
                            acPayMethod = null,
                            anClerk = anUserId,
                            anValue = (decimal)rcCashRegister.TotalRevenue,
                            anPaid = (decimal)rcCashRegister.TotalRevenue,
                            anRefund = decimal.Zero,
                            acDoc1 = PantheonKeyHelper.GenerateSubstituteCashRegisterKey(rcCashRegister.JournalNum, rcCashRegister.EndUts, rcCashRegister.AcDocType),
                            adDateDoc1 = null,
                            acDoc2 = null,
                            adDateDoc2 = null,
                            acCurrency = paDocType.acPayOrdCurr,
                            acLocked = "F",
                            acStatus = "P", // Processed
                            anUserIns = null,
                            adTimeIns = DateTime.Now,
                            anUserChg = null,
                            adTimeChg = DateTime.Now,
                            acNote = null
                        };


                        // : : : INSERT CASH REGISTER ITEMS : : :
                        pantheonCashRegister.Items = new List<tHE_CashRegItem_Db>();
                        // Item numbers start at 1 and follow input order. For example, three
                        // payment items get anNo 1, 2 and 3 under the same acKey.
                        int itemCounter = 0;
                        foreach (var rcCrItem in rcCashRegister.Items)
                        {
                            itemCounter += 1;
                            tHE_CashRegItem_Db item = new tHE_CashRegItem_Db
                            {
                                acKey = generatedKey,
                                anNo = itemCounter,
                                acName = null,
                                acPayMethod = rcCrItem.PaymentTypeCode,
                                anAmount = (decimal)rcCrItem.TotalAmount,
                                acLnkKey = null,
                                acAcct = null,
                                acCostDrv = null,
                                acDept = null,
                                anEventTypeID = null,
                                acLinkDoc = null,
                                anUserIns = null,
                                adTimeIns = DateTime.Now,
                                anUserChg = null,
                                adTimeChg = DateTime.Now,
                                acTrvlType = null
                            };

                            pantheonCashRegister.Items.Add(item);
                        }

                        // : : : INSERT INVOICES : : :
                        pantheonCashRegister.Invoices = new List<tHE_LinkMoveCashReg_Db>();
                        foreach (var rcCrInv in rcCashRegister.Invoices)
                        {
                            // The link key comes from the invoice's own reference, timestamp and
                            // doc type, not from the register's. acLnkKey then points back to the
                            // register.
                            string invoiceKey = PantheonKeyHelper.GenerateMoveKeyDirect(rcCrInv.InvoiceRef, rcCrInv.InvoiceUts, rcCrInv.AcDocType);
                            tHE_LinkMoveCashReg_Db invoice = new tHE_LinkMoveCashReg_Db
                            {
                                acKey = invoiceKey,
                                anNo = 0,
                                acLnkKey = generatedKey,
                                anLnkNo = 0,
                                acType = "MS",
                                acTypeA = null,
                                acTypeB = "MS",
                                anFieldNA = 0,
                                anFieldNB = 0,
                                anUserId = null,
                                adDate = null,
                                acValue = null,
                                anUserChg = null,
                                adTimeIns = DateTime.Now,
                                adTimeChg = DateTime.Now,
                                anUserIns = null
                            };

                            pantheonCashRegister.Invoices.Add(invoice);
                        }

                        // : : : VALIDATION : : :

                        var validationResponse = tHE_CashReg_Db_Validator.Validate(pantheonCashRegister);
                        // An invalid register is reported under its JournalId and left out, while
                        // the remaining registers are still processed.
                        if (validationResponse.HasErrors)
                        {
                            cashRegistersTransformationData.TransferResponse.AddValidationResponse(rcCashRegister.JournalId, validationResponse);
                            continue;
                        }

                        // : : : APPEND REQ. FIELDS TO RESULT ARRAY : : :
                        resultingCashRegisters.Add(pantheonCashRegister);

                    }
                } // Cash register exists on the PA side -> skipping
            }
            // Only new registers with a known doc type that passed validation reach the batch
            // insert.
            cashRegistersTransformationData.CashRegisters = resultingCashRegisters;
            return cashRegistersTransformationData;
        }


   


    }
}
