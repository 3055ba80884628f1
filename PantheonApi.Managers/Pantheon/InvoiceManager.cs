/*
 * Converts a batch of source invoices into Pantheon move records and writes them to the Pantheon
 * database. Each public entry point decrypts the data link into a connection string, runs a
 * transform step, and passes three lists to one repository call: new invoices, fiscalisation
 * updates, and cancellation links. The transform adds any missing cancelling invoices to the batch
 * and builds a key for each invoice. It loads lookup data in bulk, builds the header,
 * fiscalisation, items and payments of each invoice, and validates it. It then sorts the invoice
 * into insert, fiscalise or cancel by comparing its key with records already stored, and errors
 * are collected per invoice id in a DataTransferResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;

namespace PantheonApi.Managers.Pantheon
{
    /// <summary>
    /// Holds no fields, so nothing is shared between calls; each call creates its own repositories
    /// from the connection string it decrypts.
    /// </summary>
    public class InvoiceManager
    {
        /// <summary>
        /// Inserts given rc_Invoices to Pantheon database.
        /// </summary>
        /// <param name="invoices">Invoices to be inserted.</param>
        public async Task<DataTransferResponse> InsertInvoicesAsync_2(string dataLink, IEnumerable<Rc_tRA_Move> invoices)
        {
            // Decryption must come first, because the transform and every repository need the
            // plain connection string.
            var connectionString = _decryptDataLink(dataLink);

            // The transform only reads and builds objects; nothing is written before the
            // ProcessInvoices call below.
            InvoicesTransformationData transformationData = await _transformInvoices_2(connectionString, invoices);

            var pantheonInvoicesRepository = new PantheonInvoiceRepository(connectionString);

            // When all three lists are empty there is nothing to write, so the response goes back
            // without touching the database. It may still hold messages, for example when every
            // invoice in the batch failed validation.
            if (!transformationData.InvoicesToInsert.Any() && !transformationData.InvoicesToFiscalize.Any() && !transformationData.InvoicesToCancel.Any())
                return transformationData.TransferResponse;

            // The repository gets all three lists in one call and returns an affected-row count,
            // which is only checked for being negative.
            var affectedRows = await pantheonInvoicesRepository.ProcessInvoices(transformationData.InvoicesToInsert, transformationData.InvoicesToFiscalize, transformationData.InvoicesToCancel);
            // The error is filed under id 0 because the failure belongs to the whole batch, not to
            // one invoice; per-invoice messages already in the response stay.
            if (affectedRows < 0)
                transformationData.TransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING INVOICES!");

            return transformationData.TransferResponse;
        }

        /// <summary>
        /// Variant of the transform that reads the Pantheon-prefixed subject, product, unit and tax
        /// codes straight from the source items. It checks only doc type, way of sale, invoice ref
        /// and the model's own Validate, and does not look up products, units, taxes or payment
        /// methods.
        /// </summary>
        private async Task<InvoicesTransformationData> _transformInvoices_2(string connectionString, IEnumerable<Rc_tRA_Move> rcInvoices)

        {
            var allRcInvoices = new List<Rc_tRA_Move>();
            allRcInvoices.AddRange(rcInvoices);
            // A cancellation link needs the key of the cancelling invoice, so each cancelled
            // invoice whose canceller is not in the batch brings its CancelledByInvoice along. For
            // example, a batch holding only A, cancelled by B, becomes the list A, B, and B is
            // then built and processed like any other invoice.
            allRcInvoices.AddRange(rcInvoices.Where(rci => rci.IsCancelled && !rcInvoices.Any(i => i.InvoiceId == rci.CancelledByInvoiceId)).Select(rci => rci.CancelledByInvoice));

            var invoicesTransformationData = new InvoicesTransformationData();
            // All per-invoice errors go into this response under the source InvoiceId, and
            // HasErrors later reads them back to decide whether an invoice is kept.
            invoicesTransformationData.TransferResponse = new DataTransferResponse();

            var pantheonInvoicesToInsert = new List<tHE_Move_Db>();
            var pantheonInvoicesToCancel = new List<tHE_LinkMoveMove_Db>();
            var pantheonInvoicesToFiscalize = new List<tHE_MoveFiscalisation_Db>();

            var rcInvoicesWithError = new List<Rc_tRA_Move>();

            var pantheonInvoicesRepository = new PantheonInvoiceRepository(connectionString);
            var pantheonProductsRepository = new PantheonItemRepository(connectionString);
            var pantheonPaymentMethodsRepository = new PantheonPaymentMethodRepository(connectionString);
            var docTypeRepo = new PantheonDocTypeRepository(connectionString);
            var clerkRepo = new PantheonClerkRepository(connectionString);

            // The primary currency from the system parameters is put on every header and payment;
            // if no parameter row comes back, the null-conditional leaves the currency null.
            var defaultSys = await pantheonInvoicesRepository.GetDefaultSystemParameters();
            var defaultCurrency = defaultSys?.acPrimCurrency;

            var docTypes = new List<string>();
            var acKeysDict = new Dictionary<int, string>();

            // The first pass only gathers doc types and keys, so that each lookup below can be one
            // bulk query instead of one query per invoice.
            foreach (var rcInvoice in allRcInvoices)
            {
                docTypes.Add(rcInvoice.AcDocType);
                string acKeyGenerated = PantheonKeyHelper.GenerateMoveKeyDirect(rcInvoice.InvoiceRef, rcInvoice.InvoiceUts, rcInvoice.AcDocType);
                // An invoice whose key comes back null gets no map entry, and its header is built
                // with a null acKey.
                if (acKeyGenerated != null)
                {
                    acKeysDict.Add(rcInvoice.InvoiceId, acKeyGenerated);
                }
            }

            //DOC TYPES

            docTypes = docTypes.Distinct().ToList();
            // Remove deletes only the first null, but after Distinct there is at most one, so the
            // list sent to the repository holds no null.
            docTypes.Remove(null);
            var docTypesMapped = await docTypeRepo.GetDocTypesByKeys(docTypes);
            // ToDictionary requires the returned doc types to have unique acDocType values.
            var docTypesDict = docTypesMapped.ToDictionary(mapItem => mapItem.acDocType, mapItem => mapItem); //tPA_SetDocType_Db

            //CHECK PANTHEON INVOICES FOR INSERT AND CANCEL
            var pantheonInvoicesMapped = await pantheonInvoicesRepository.GetInvoicesWithFiscalizationByKeysAsync(acKeysDict.Values);
            // Stored invoices, with their fiscalisation records, are indexed by acKey; a hit later
            // means update or cancel, and a miss means insert.
            var existingInvoicesDict = pantheonInvoicesMapped.ToDictionary(pantheonInvoice => pantheonInvoice.acKey, pantheonInvoice => pantheonInvoice);

            // The current clerk id is read once and stamped as clerk and note clerk on every
            // header in the batch.
            var currentUserId = (int)await clerkRepo.GetCurrentUserId();

            //WAY OF SALE
            var subjectCodes = allRcInvoices.Select(s => s.PantheonSubjectCode);
            var subjectCodeToWayOfSaleMaps = await pantheonInvoicesRepository.GetSubjectCodeToWayOfSaleMapAsync(subjectCodes);
            // Map keys are trimmed and lower-cased, and the lookup below uses the same
            // normalisation, so a source code of "  Ab12 " matches a stored subject "AB12".
            var subjectCodeToWayOfSaleDict = subjectCodeToWayOfSaleMaps.ToDictionary(mapItem => mapItem.acSubject.Trim().ToLower(), mapItem => mapItem); //tHE_SetSubj_CodeMap_Db

            //foreach invoice
            foreach (var rcInvoice in allRcInvoices)
            {
                //start numbering
                int currentItemNumber = 1;
                // Item and payment line numbers restart at 1 for each invoice, so anNo is unique
                // only within one acKey.
                int currentPaymentNumber = 1;


                //issuer, receiver, dept...
                string issuer = null;
                string receiver = null;
                string wayOfSale = null;
                string dept = null;
                tPA_SetDocType_Db docType = null;
                // A blank doc type raises no error here and leaves issuer, receiver, department
                // and DocType null. An unknown one adds an error but processing continues, so the
                // later checks can add their own messages for the same invoice.
                if (!string.IsNullOrWhiteSpace(rcInvoice.AcDocType))
                {
                    if (!docTypesDict.ContainsKey(rcInvoice.AcDocType))
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Unknown issuer for doc type: " + rcInvoice.AcDocType);
                    }
                    else
                    {
                        docType = docTypesDict[rcInvoice.AcDocType];
                        issuer = docType.acIssuer;
                        receiver = docType.acReceiver;
                        dept = docType.acDept;
                    }
                }


                //subject
                if (string.IsNullOrWhiteSpace(rcInvoice.PantheonSubjectCode))
                {
                    // With no subject code, the doc type's receiver becomes the subject and is
                    // written back into the source object, and the way of sale is set to "K". If
                    // the doc type was not found, the receiver is still null here.
                    rcInvoice.PantheonSubjectCode = receiver;
                    wayOfSale = "K";
                }
                else
                {
                    receiver = rcInvoice.PantheonSubjectCode;
                    // The indexer is used without a ContainsKey check, so every non-blank subject
                    // code must have a way-of-sale mapping in the database.
                    wayOfSale = subjectCodeToWayOfSaleDict[rcInvoice.PantheonSubjectCode.Trim().ToLower()].acWayOfSale;
                }

                //basic info
                var pantheonInvoice = new tHE_Move_Db()
                {
                    acKey = acKeysDict.ContainsKey(rcInvoice.InvoiceId) ? acKeysDict[rcInvoice.InvoiceId] : null,
                    acDocType = rcInvoice.AcDocType,
                    adDate = rcInvoice.InvoiceUts.Date,
                    acReceiver = rcInvoice.PantheonSubjectCode,
                    acIssuer = issuer,
                    acDept = dept,
                    acReceiverStock = "N",
                    acIssuerStock = "Y",
                    acWayOfSale = wayOfSale,
                    adDateInv = rcInvoice.InvoiceUts.Date,
                    acPriceRate = "1",
                    anDaysForPayment = 0,
                    adDateDue = rcInvoice.InvoiceUts.Date,
                    adDateVAT = rcInvoice.InvoiceUts.Date,

                    anValue = (decimal)rcInvoice.TotalAmount,
                    anVAT = (decimal)rcInvoice.TotalTax,
                    anVATIn = 0,
                    anVATBase = 0,
                    anDiscount = 0,
                    anForPay = (decimal)rcInvoice.TotalAmountWithTax,
                    acVerifiedPrices = "T",
                    anCurrValue = (decimal)rcInvoice.TotalAmountWithTax,
                    anFXRate = 1,
                    acPosted = "T",
                    anRoundItem = 0.01m,
                    anRoundValue = 0.01m,
                    acCurrency = defaultCurrency,
                    acFiscSalesBookSetNo = "",
                    acFiscSalesBookSerNo = "",
                    acFiscSalesBookDocNo = "",

                    anRebate = 0,
                    anTransport = 0,
                    anDuty = 0,
                    anDirectCost = 0,
                    anIncTax = 0,
                    anBnkAcctNo = 0,
                    anRoundItemFC = 0,
                    anRoundValueOC = 0,
                    anRoundPrice = 0,

                    DocType = docType,
                    anClerk = currentUserId,
                    anNoteClerk = currentUserId,
                };


                //fiscalisation
                if (rcInvoice.InvoiceRef == null)
                {
                    // A missing ref only adds an error; items and payments are still built, so
                    // Validate can report on them before the invoice is dropped at the HasErrors
                    // check.
                    invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Invoice ref is not set.");
                }
                else
                {

                    //parse invoice ref
                    var refParts = rcInvoice.InvoiceRef.Split('-');

                    // TryParse sets its out value to 0 on failure, and the != 0 tests reject zero
                    // values, so a ref is valid only when both the device and the number are
                    // non-zero integers.
                    var fiscalDevice = 0;
                    var fiscalNumber = 0;
                    var isValidInvoiceRef = false;
                    // Dash form is workplace-device-number. For example, "POS1-2-145" gives
                    // workplace "POS1", device 2 and number 145; anything other than exactly three
                    // parts falls through to the slash form.
                    if (refParts.Length == 3 && !string.IsNullOrWhiteSpace(refParts[0]) && int.TryParse(refParts[1], out fiscalDevice) && int.TryParse(refParts[2], out fiscalNumber) && fiscalDevice != 0 &&
                        fiscalNumber != 0)
                    {
                        isValidInvoiceRef = true;

                    }
                    else
                    {
                        // Slash form is number/workplace/device. For example, "145/POS1/2" gives
                        // number 145, workplace "POS1" and device 2; the parse reassigns both out
                        // values, so results from a failed dash attempt are overwritten.
                        refParts = rcInvoice.InvoiceRef.Split('/');
                        if (refParts.Length == 3 && !string.IsNullOrWhiteSpace(refParts[1]) && int.TryParse(refParts[2], out fiscalDevice) && int.TryParse(refParts[0], out fiscalNumber) && fiscalDevice != 0 && fiscalNumber != 0)
                        {
                            isValidInvoiceRef = true;

                        }
                        else
                        {
                            isValidInvoiceRef = false;
                        }
                    }

              
                    // An invalid ref leaves Fiscalisation null, so this invoice can never reach
                    // the fiscalise branch below.
                    if (!isValidInvoiceRef)
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Invalid invoice ref: " + rcInvoice.InvoiceRef);
                    }
                    else
                    {
                        // The workplace is taken from part 0 when refParts still equals the dash
                        // split, which holds only when the dash form was accepted; otherwise it
                        // comes from part 1 of the slash split. The key is read with the indexer,
                        // so a valid ref requires a generated key. Insert time, fiscal date and
                        // year all come from VersionUts, and the change time comes from the local
                        // clock.
                        pantheonInvoice.Fiscalisation = new tHE_MoveFiscalisation_Db()
                        {
                            acKey = acKeysDict[rcInvoice.InvoiceId],
                            acWorkPlace = refParts.SequenceEqual(rcInvoice.InvoiceRef.Split('-')) ? refParts[0] : refParts[1],
                            anFiscalDevice = fiscalDevice,
                            acFiscalDevice = fiscalDevice.ToString(),
                            anFiscalNumber = fiscalNumber,
                            acZIK = rcInvoice.ZkiCode,
                            acJIR = rcInvoice.JirCode,
                            adTimeIns = rcInvoice.VersionUts,
                            anUserIns = null,
                            adTimeChg = DateTime.Now,
                            anUserChg = null,
                            acDocType = rcInvoice.AcDocType,
                            acYearInv = rcInvoice.VersionUts.Year.ToString(),
                            acError = null,
                            adFiscalDate = rcInvoice.VersionUts
                        };
                    }
                }

                //items
                pantheonInvoice.Items = new List<tHE_MoveItem_Db>();
                // Each source item becomes one move item that shares the header's key and
                // department.
                foreach (var rcInvoiceItem in rcInvoice.Items)
                {
                    // With a discount, the undiscounted gross price is the base and the discount
                    // is taken off below; without one, the actual gross price is used as is.
                    // Example: OriginalPriceWithTax 12.5, DiscountFactor 0.2 and Quantity 2 give
                    // retailPrice 12.5, a gross of 25, rebate1 5 and actualForPay 20.
                    var retailPrice = rcInvoiceItem.DiscountFactor != 0 ? rcInvoiceItem.OriginalPriceWithTax : rcInvoiceItem.PriceWithTax;
                    var actualTotalAmountWithoutTax = retailPrice * rcInvoiceItem.Quantity;
                    var rebate1 = retailPrice * rcInvoiceItem.Quantity * rcInvoiceItem.DiscountFactor;
                    var actualForPay = actualTotalAmountWithoutTax - rebate1;
                    // The VAT base is taken out of the gross amount to pay; with TotalTaxFactor
                    // 0.25, a payable 20 gives a base of 20 / 1.25 = 16.
                    var calculatedFpByRetailPrice = actualForPay / (1 + rcInvoiceItem.TotalTaxFactor);

                    var moveItem = new tHE_MoveItem_Db()
                    {
                        acKey = pantheonInvoice.acKey,
                        anNo = currentItemNumber,
                        acIdent = rcInvoiceItem.PantheonProductCode,
                        acName = rcInvoiceItem.ProductName,
                        anQty = (decimal)rcInvoiceItem.Quantity,
                        anQtyTemp = (decimal)rcInvoiceItem.Quantity,
                        anQtyConverted = (decimal)rcInvoiceItem.Quantity,
                        acUM = rcInvoiceItem.PantheonMeasurementUnitCode,
                        anPrice = rcInvoiceItem.Price,
                        anExcise = rcInvoiceItem.PriceFee,
                        anRebate = rcInvoiceItem.DiscountFactor * 100,
                        anRebate1 = rcInvoiceItem.DiscountFactor * 100,
                        acVATCode = rcInvoiceItem.PantheonTaxCode,
                        anVAT = rcInvoiceItem.TotalTaxFactor * 100,
                        anRTPrice = retailPrice,
                        anSalePrice = rcInvoiceItem.OriginalPriceWithTax,


                        acVATCodeTR = rcInvoiceItem.PantheonTaxCode,
                        anVATIn = rcInvoiceItem.TotalTaxFactor * 100,
                        anInRTPrice = retailPrice,
                        anInSalePrice = retailPrice,

                        anRetailPrice = (decimal)rcInvoiceItem.OriginalPriceWithTax,
                        anPVForPay = (decimal)actualForPay,
                        anPVOCForPay = (decimal)actualForPay,
                        anPVDiscount = (decimal)rebate1,
                        anPVOCDiscount = (decimal)rebate1,
                        anPVVATBase = (decimal)calculatedFpByRetailPrice,

                        anRebate2 = 0,
                        anRebate3 = 0,
                        anStockPrice = 0,
                        anPriceCurrency = 0,
                        anLnkNo = 0,
                        anTransport = 0,
                        anDuty = 0,
                        anDirectCost = 0,
                        anIncTax = 0,
                        anRTPriceP = 0,
                        anWSPriceP = 0,
                        anWSPrice = 0,
                        anWSPrice2P = 0,
                        anWSPrice2 = 0,
                        anPackQty = 0,
                        anWarrenty = 0,
                        anExciseP = 0,
                        anFixPriceDiff = 0,
                        anVType = 0,
                        anDimVolume = 0,
                        anDimWeight = 0,
                        anDimWeightBrutto = 0,
                        anInWSPrice2P = 0,
                        anInWSPrice2 = 0,
                        anInWSPriceP = 0,
                        anInWSPrice = 0,
                        anInRTPriceP = 0,
                        anPurExciseE = 0,
                        anPurExciseA = 0,
                        anPurExciseT = 0,
                        anBeatShare = 0,


                        anPVExcise = 0,
                        anPVOCExcise = 0,
                        anPVOCTransport = 0,
                        anPVOCDuty = 0,
                        anPVOCIncVAT = 0,
                        anPVOCDirectCost = 0,
                        anPVOCBeatShare = 0,
                        anPVOCNonBeatShare = 0,
                        anPVOCFixPriceDiff = 0,
                        anPVOCStockValue = 0,
                        anPVOCSuppExcise = 0,
                        anPVOCSuppExciseIncSV = 0,
                        anPVOCIncVATWoExc = 0,
                        anPVOCVATBaseWoExc = 0,
                        anPVOCForPayWoExc = 0,
                        anPVOCSuppExciseIncVB = 0,
                        anPVOCSuppExciseNonIncVB = 0,
                        anPVOCBeatShareWoExc = 0,
                        anPVOCNonBeatShareWoExc = 0,
                        anUMToUM3 = 0,
                        acDept = pantheonInvoice.acDept


                    };
                    // These values depend on fields set in the initializer, so they must come
                    // after it. VAT is base × rate / 100: with base 16 and anVAT 25 that gives 4,
                    // and anPVValue is base plus discount, 16 + 5 = 21. The OC copies equal the PV
                    // values because the FX rate is fixed at 1.
                    moveItem.anPVOCVAT = moveItem.anPVVATBase * ((decimal)moveItem.anVAT / 100);
                    moveItem.anPVVAT = moveItem.anPVOCVAT;
                    moveItem.anPVValue = moveItem.anPVVATBase + moveItem.anPVDiscount;
                    moveItem.anPVOCVATBase = moveItem.anPVVATBase;
                    moveItem.anPVOCValue = moveItem.anPVValue;
                    currentItemNumber++;

                    pantheonInvoice.Items.Add(moveItem);
                }

                //payments
                pantheonInvoice.Payments = new List<tHE_MoveCash_Db>();
                // Each payment becomes one cash line in the default currency, with the same amount
                // as both the amount and the currency amount.
                foreach (var rcInvoiceCash in rcInvoice.Payments)
                {
                    var moveCash = new tHE_MoveCash_Db()
                    {
                        acKey = pantheonInvoice.acKey,
                        anNo = currentPaymentNumber,
                        acPayMethod = rcInvoiceCash.PantheonPaymentTypeCode,
                        anAmount = (decimal)rcInvoiceCash.Amount,
                        acCurrency = defaultCurrency,
                        anAmountCurr = (decimal)rcInvoiceCash.Amount,
                        acName = null,
                        adTimeChg = DateTime.Now,
                        adTimeIns = DateTime.Now,
                        anUserChg = 0,
                        anUserIns = 0
                    };
                    currentPaymentNumber++;

                    pantheonInvoice.Payments.Add(moveCash);
                }


                //validating and inserting
                invoicesTransformationData.TransferResponse.AddValidationResponse(rcInvoice.InvoiceId, pantheonInvoice.Validate());
                // HasErrors covers every message filed under this invoice id, from the doc type,
                // ref and Validate steps alike. A failing invoice is neither inserted, fiscalised
                // nor cancelled, and is only collected in InvoicesWithError.
                if (invoicesTransformationData.TransferResponse.HasErrors(rcInvoice.InvoiceId))
                {
                    rcInvoicesWithError.Add(rcInvoice);
                    continue;
                }

                // For an invoice already stored, only two updates are possible: adding a missing
                // JIR, and adding a cancellation link. Items, payments and header values of the
                // stored record are not changed.
                if (existingInvoicesDict.ContainsKey(pantheonInvoice.acKey))
                {
                    var existingInvoice = existingInvoicesDict[pantheonInvoice.acKey];

                    // Fiscalisation is updated only when the new data has a JIR and the stored
                    // record has a fiscalisation row whose JIR is blank, so a JIR already set is
                    // never overwritten.
                    if (pantheonInvoice.Fiscalisation != null && existingInvoice.Fiscalisation != null && !string.IsNullOrWhiteSpace(pantheonInvoice.Fiscalisation.acJIR) && string.IsNullOrWhiteSpace(existingInvoice.Fiscalisation.acJIR))
                    {
                        //fiscalize invoice
                        var pantheonFiscalisationForUpdate = existingInvoice.Fiscalisation;
                        // The stored fiscalisation object itself is changed and queued, so only
                        // JIR, fiscal date, change time and key differ from what is in the
                        // database.
                        pantheonFiscalisationForUpdate.acJIR = pantheonInvoice.Fiscalisation.acJIR;
                        pantheonFiscalisationForUpdate.adFiscalDate = pantheonInvoice.Fiscalisation.adFiscalDate;
                        pantheonFiscalisationForUpdate.adTimeChg = DateTime.Now;
                        pantheonFiscalisationForUpdate.acKey = pantheonInvoice.acKey;
                        pantheonInvoicesToFiscalize.Add(pantheonFiscalisationForUpdate);
                    }

                    // A link is added only if the stored invoice is not yet cancelled, which keeps
                    // a repeated batch from adding a second link. The canceller's key must be in
                    // acKeysDict, which the batch extension at the top is there to provide.
                    if (rcInvoice.IsCancelled && !existingInvoice.IsCancelled)
                    {
                        //cancel invoice

                        var moveLink = new tHE_LinkMoveMove_Db
                        {
                            acKey = existingInvoice.acKey,
                            acLnkKey = acKeysDict[rcInvoice.CancelledByInvoiceId.Value],
                            acType = "MS",
                            anLnkNo = 0,
                            anNo = 0,
                            anFieldNA = 0,
                            anFieldNB = 0,
                            acTypeA = null,
                            acTypeB = null,
                            acValue = null,
                            adDate = null,
                            adTimeChg = DateTime.Now,
                            adTimeIns = DateTime.Now,
                            anUserChg = 0,
                            anUserId = null,
                            anUserIns = 0

                        };
                        // The link joins the cancelled invoice's key to the canceller's key with
                        // type "MS".
                        pantheonInvoicesToCancel.Add(moveLink);
                    }
                }
                else
                {
                    // A new invoice is queued with its items, payments and fiscalisation attached,
                    // all in one object.
                    pantheonInvoicesToInsert.Add(pantheonInvoice);

                    // A new invoice that arrives already cancelled is inserted and linked in the
                    // same ProcessInvoices call.
                    if (rcInvoice.IsCancelled)
                    {
                        //cancel invoice

                        var moveLink = new tHE_LinkMoveMove_Db
                        {
                            acKey = acKeysDict[rcInvoice.InvoiceId],
                            acLnkKey = acKeysDict[rcInvoice.CancelledByInvoiceId.Value],
                            acType = "MS",
                            anLnkNo = 0,
                            anNo = 0,
                            anFieldNA = 0,
                            anFieldNB = 0,
                            acTypeA = null,
                            acTypeB = null,
                            acValue = null,
                            adDate = null,
                            adTimeChg = DateTime.Now,
                            adTimeIns = DateTime.Now,
                            anUserChg = 0,
                            anUserId = null,
                            anUserIns = 0
                        };
                        pantheonInvoicesToCancel.Add(moveLink);
                    }

                }
            }

            // The lists are returned rather than written here, so the caller decides whether to
            // make the database call at all.
            invoicesTransformationData.InvoicesToInsert = pantheonInvoicesToInsert;
            invoicesTransformationData.InvoicesToCancel = pantheonInvoicesToCancel;
            invoicesTransformationData.InvoicesToFiscalize = pantheonInvoicesToFiscalize;

            // Source invoices rejected by the error check are kept here, apart from the messages
            // in TransferResponse.
            invoicesTransformationData.InvoicesWithError = rcInvoicesWithError;
            return invoicesTransformationData;
        }


        /// <summary>
        /// Inserts given rc_Invoices to Pantheon database.
        /// </summary>
        /// <param name="dataLink"></param>
        /// <param name="invoices">Invoices to be inserted.</param>
        public async Task<DataTransferResponse> InsertInvoicesAsync(string dataLink, IEnumerable<Rc_tRA_Move> invoices)
        {
            // Same flow as the variant above, but it runs the transform that also validates
            // products, units, tax groups and payment methods.
            var connectionString = _decryptDataLink(dataLink);

            InvoicesTransformationData transformationData = await _transformInvoices(connectionString, invoices);

            var pantheonInvoicesRepository = new PantheonInvoiceRepository(connectionString);

            if (!transformationData.InvoicesToInsert.Any() && !transformationData.InvoicesToFiscalize.Any() && !transformationData.InvoicesToCancel.Any())
                return transformationData.TransferResponse;

            var affectedRows = await pantheonInvoicesRepository.ProcessInvoices(transformationData.InvoicesToInsert, transformationData.InvoicesToFiscalize, transformationData.InvoicesToCancel);
            if (affectedRows < 0)
                transformationData.TransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING INVOICES!");

            return transformationData.TransferResponse;
        }

        /// <summary>
        /// The data link is an encrypted connection string; PantheonEncryptor decrypts it, and both
        /// entry points call this before any repository is created.
        /// </summary>
        private string _decryptDataLink(string dataLink)
        {
            return Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);
        }

        /// <summary>
        /// Transform that reads SubjectCode, ProductCode, MeasurePantheonCode and TaxGroupCode from
        /// the source. It checks each product, unit, tax group and payment method against the
        /// database, and files a missing way of sale as an error for that invoice.
        /// </summary>
        private async Task<InvoicesTransformationData> _transformInvoices(string connectionString, IEnumerable<Rc_tRA_Move> rcInvoices)

        {
            var allRcInvoices = new List<Rc_tRA_Move>();
            allRcInvoices.AddRange(rcInvoices);
            // Same batch extension as in the variant: a cancelling invoice missing from the batch
            // is appended, so its key can be generated and linked.
            allRcInvoices.AddRange(rcInvoices.Where(rci => rci.IsCancelled && !rcInvoices.Any(i => i.InvoiceId == rci.CancelledByInvoiceId)).Select(rci => rci.CancelledByInvoice));

            var invoicesTransformationData = new InvoicesTransformationData();
            invoicesTransformationData.TransferResponse = new DataTransferResponse();

            var pantheonInvoicesToInsert = new List<tHE_Move_Db>();
            var pantheonInvoicesToCancel = new List<tHE_LinkMoveMove_Db>();
            var pantheonInvoicesToFiscalize = new List<tHE_MoveFiscalisation_Db>();

            var rcInvoicesWithError = new List<Rc_tRA_Move>();

            var pantheonInvoicesRepository = new PantheonInvoiceRepository(connectionString);
            var pantheonProductsRepository = new PantheonItemRepository(connectionString);
            var pantheonPaymentMethodsRepository = new PantheonPaymentMethodRepository(connectionString);
            var docTypeRepo = new PantheonDocTypeRepository(connectionString);
            var clerkRepo = new PantheonClerkRepository(connectionString);

            var defaultSys = await pantheonInvoicesRepository.GetDefaultSystemParameters();
            var defaultCurrency = defaultSys?.acPrimCurrency;

            var subjectCodes = new List<string>();
            var docTypes = new List<string>();
            var acKeysDict = new Dictionary<int, string>();
            var productIdents = new List<string>();
            var measureCodes = new List<string>();
            var taxGroupCodes = new List<string>();
            var paymentMethodCodes = new List<string>();

            // The first pass gathers every code that a bulk lookup below needs, alongside the doc
            // types and keys.
            foreach (var rcInvoice in allRcInvoices)
            {
                subjectCodes.Add(rcInvoice.SubjectCode);
                docTypes.Add(rcInvoice.AcDocType);
                string acKeyGenerated = PantheonKeyHelper.GenerateMoveKeyDirect(rcInvoice.InvoiceRef, rcInvoice.InvoiceUts, rcInvoice.AcDocType);
                if (acKeyGenerated != null)
                {
                    acKeysDict.Add(rcInvoice.InvoiceId, acKeyGenerated);
                }
                foreach (var item in rcInvoice.Items)
                {
                    productIdents.Add(item.ProductCode);
                    measureCodes.Add(item.MeasurePantheonCode);
                    taxGroupCodes.Add(item.TaxGroupCode);

                }
                // Payment codes are collected from every payment, including blank ones; Distinct
                // and Remove(null) below clear duplicates and the single null.
                paymentMethodCodes.AddRange(rcInvoice.Payments.Select(p => p.PaymentTypeCode));
            }
            // After Distinct there is at most one null, so one Remove clears it before the subject
            // codes are sent to the repository.
            subjectCodes = subjectCodes.Distinct().ToList();
            subjectCodes.Remove(null);

            //WAY OF SALE
            var subjectCodeToWayOfSaleMaps = await pantheonInvoicesRepository.GetSubjectCodeToWayOfSaleMapAsync(subjectCodes);
            // Here the keys are the subject codes as stored, so the lookup below needs an exact,
            // case-sensitive match.
            var subjectCodeToWayOfSaleDict = subjectCodeToWayOfSaleMaps.ToDictionary(mapItem => mapItem.acSubject, mapItem => mapItem); //tHE_SetSubj_CodeMap_Db

            //DOC TYPES

            docTypes = docTypes.Distinct().ToList();
            docTypes.Remove(null);
            var docTypesMapped = await docTypeRepo.GetDocTypesByKeys(docTypes);
            var docTypesDict = docTypesMapped.ToDictionary(mapItem => mapItem.acDocType, mapItem => mapItem); //tPA_SetDocType_Db

            //CHECK PANTHEON INVOICES FOR INSERT AND CANCEL
            var pantheonInvoicesMapped = await pantheonInvoicesRepository.GetInvoicesWithFiscalizationByKeysAsync(acKeysDict.Values);
            // Stored invoices indexed by key decide insert versus update, as in the variant.
            var existingInvoicesDict = pantheonInvoicesMapped.ToDictionary(pantheonInvoice => pantheonInvoice.acKey, pantheonInvoice => pantheonInvoice);

            //PRODUCTS

            productIdents = productIdents.Distinct().ToList();
            productIdents.Remove(null);

            // The repository returns a map from product ident to a bool, and the item loop reads
            // it with the indexer and treats false as an invalid code.
            var existingProductsDict = await pantheonProductsRepository.GetItemsMapByIdents(productIdents);

            //MEASURES

            measureCodes = measureCodes.Distinct().ToList();
            measureCodes.Remove(null);
            // Units are trimmed and upper-cased before the query, and the item check uses the same
            // normalisation, so " kom " is looked up as "KOM".
            measureCodes = measureCodes.Select(mu => mu.Trim().ToUpper()).ToList();

            var existingMeasuresDict = await pantheonProductsRepository.GetMeasuresMapByCodesAsync(measureCodes);

            //TAX GROUPS

            taxGroupCodes = taxGroupCodes.Distinct().ToList();
            taxGroupCodes.Remove(null);

            // Tax groups are matched exactly, with no trimming or case change, both here and in
            // the item check.
            var existingTaxGroupsDict = await pantheonProductsRepository.GetTaxMapByCodesAsync(taxGroupCodes);

            //PAYMENT METHODS

            paymentMethodCodes = paymentMethodCodes.Distinct().ToList();
            paymentMethodCodes.Remove(null);

            // Payment methods map to bools in the same way; a blank payment code is skipped by the
            // check in the payment loop.
            var existingPaymentMethodsDict = await pantheonPaymentMethodsRepository.GetPaymentMethodsMapByCodesAsync(paymentMethodCodes);


            // One clerk id, read once, is stamped on every header.
            var currentUserId = (int)await clerkRepo.GetCurrentUserId();
            //foreach invoice
            foreach (var rcInvoice in allRcInvoices)
            {
                //start numbering
                int currentItemNumber = 1;
                int currentPaymentNumber = 1;


                //issuer, receiver, dept...
                string issuer = null;
                string receiver = null;
                string wayOfSale = null;
                string dept = null;
                tPA_SetDocType_Db docType = null;
                // A blank doc type passes silently with null issuer, receiver and department; an
                // unknown one adds an error and processing continues.
                if (!string.IsNullOrWhiteSpace(rcInvoice.AcDocType))
                {
                    if (!docTypesDict.ContainsKey(rcInvoice.AcDocType))
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Unknown issuer for doc type: " + rcInvoice.AcDocType);
                    }
                    else
                    {
                        docType = docTypesDict[rcInvoice.AcDocType];
                        issuer = docType.acIssuer;
                        receiver = docType.acReceiver;
                        dept = docType.acDept;
                    }
                }


                //subject
                if (string.IsNullOrWhiteSpace(rcInvoice.SubjectCode))
                {
                    // The doc type's receiver stands in for a missing subject and is written back
                    // into the source object, with way of sale "K".
                    rcInvoice.SubjectCode = receiver;
                    wayOfSale = "K";
                }
                else
                {
                    receiver = rcInvoice.SubjectCode;
                    // Unlike the variant, an unmapped subject code only adds an error and leaves
                    // the way of sale null, and the invoice is then dropped at the HasErrors
                    // check.
                    if (!subjectCodeToWayOfSaleDict.ContainsKey(rcInvoice.SubjectCode))
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Unknown way of sale for subject code: " + rcInvoice.SubjectCode);
                    }
                    else
                    {
                        wayOfSale = subjectCodeToWayOfSaleDict[rcInvoice.SubjectCode].acWayOfSale;

                    }
                }

                //basic info
                var pantheonInvoice = new tHE_Move_Db()
                {
                    acKey = acKeysDict.ContainsKey(rcInvoice.InvoiceId) ? acKeysDict[rcInvoice.InvoiceId] : null,
                    acDocType = rcInvoice.AcDocType,
                    adDate = rcInvoice.InvoiceUts.Date,
                    acReceiver = rcInvoice.SubjectCode,
                    acIssuer = issuer,
                    acDept = dept,
                    acReceiverStock = "N",
                    acIssuerStock = "Y",
                    acWayOfSale = wayOfSale,
                    adDateInv = rcInvoice.InvoiceUts.Date,
                    acPriceRate = "1",
                    anDaysForPayment = 0,
                    adDateDue = rcInvoice.InvoiceUts.Date,
                    adDateVAT = rcInvoice.InvoiceUts.Date,

                    anValue = (decimal)rcInvoice.TotalAmount,
                    anVAT = (decimal)rcInvoice.TotalTax,
                    anVATIn = 0,
                    anVATBase = 0,
                    anDiscount = 0,
                    anForPay = (decimal)rcInvoice.TotalAmountWithTax,
                    acVerifiedPrices = "T",
                    anCurrValue = (decimal)rcInvoice.TotalAmountWithTax,
                    anFXRate = 1,
                    acPosted = "T",
                    anRoundItem = 0.01m,
                    anRoundValue = 0.01m,
                    acCurrency = defaultCurrency,
                    acFiscSalesBookSetNo = "",
                    acFiscSalesBookSerNo = "",
                    acFiscSalesBookDocNo = "",

                    anRebate = 0,
                    anTransport = 0,
                    anDuty = 0,
                    anDirectCost = 0,
                    anIncTax = 0,
                    anBnkAcctNo = 0,
                    anRoundItemFC = 0,
                    anRoundValueOC = 0,
                    anRoundPrice = 0,

                    DocType = docType,
                    anClerk = currentUserId,
                    anNoteClerk = currentUserId,
                };


                //fiscalisation
                if (rcInvoice.InvoiceRef == null)
                {
                    // A missing ref is filed as an error, but the rest of the invoice is still
                    // built so that Validate can add its messages too.
                    invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Invoice ref is not set.");
                }
                else
                {

                    //parse invoice ref
                    var refParts = rcInvoice.InvoiceRef.Split('-');

                    var fiscalDevice = 0;
                    var fiscalNumber = 0;
                    var isValidInvoiceRef = false;
                    // Dash form workplace-device-number, for example "POS1-2-145"; both numbers
                    // must parse and be non-zero.
                    if (refParts.Length == 3 && !string.IsNullOrWhiteSpace(refParts[0]) && int.TryParse(refParts[1], out fiscalDevice) && int.TryParse(refParts[2], out fiscalNumber) && fiscalDevice != 0 &&
                        fiscalNumber != 0)
                    {
                        isValidInvoiceRef = true;

                    }
                    else
                    {
                        refParts = rcInvoice.InvoiceRef.Split('/');
                        // Slash form number/workplace/device, for example "145/POS1/2" giving
                        // number 145, workplace "POS1" and device 2.
                        if (refParts.Length == 3 && !string.IsNullOrWhiteSpace(refParts[1]) && int.TryParse(refParts[2], out fiscalDevice) && int.TryParse(refParts[0], out fiscalNumber) && fiscalDevice != 0 && fiscalNumber != 0)
                        {
                            isValidInvoiceRef = true;

                        }
                        else
                        {
                            isValidInvoiceRef = false;
                        }
                    }


                    // An invalid ref leaves Fiscalisation null, so the stored record can never be
                    // fiscalised from this invoice.
                    if (!isValidInvoiceRef)
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Invalid invoice ref: " + rcInvoice.InvoiceRef);
                    }
                    else
                    {
                        // The workplace comes from part 0 when the dash form was accepted, and
                        // from part 1 of the slash split otherwise. The key is read with the
                        // indexer, so it must have been generated.
                        pantheonInvoice.Fiscalisation = new tHE_MoveFiscalisation_Db()
                        {
                            acKey = acKeysDict[rcInvoice.InvoiceId],
                            acWorkPlace = refParts.SequenceEqual(rcInvoice.InvoiceRef.Split('-')) ? refParts[0] : refParts[1],
                            anFiscalDevice = fiscalDevice,
                            acFiscalDevice = fiscalDevice.ToString(),
                            anFiscalNumber = fiscalNumber,
                            acZIK = rcInvoice.ZkiCode,
                            acJIR = rcInvoice.JirCode,
                            adTimeIns = rcInvoice.VersionUts,
                            anUserIns = null,
                            adTimeChg = DateTime.Now,
                            anUserChg = null,
                            acDocType = rcInvoice.AcDocType,
                            acYearInv = rcInvoice.VersionUts.Year.ToString(),
                            acError = null,
                            adFiscalDate = rcInvoice.VersionUts
                        };
                    }
                }

                //items
                pantheonInvoice.Items = new List<tHE_MoveItem_Db>();
                foreach (var rcInvoiceItem in rcInvoice.Items)
                {
                    // Each item may add up to three errors, one each for product, unit and tax
                    // group, and building continues after any of them. The bool maps are read with
                    // the indexer, so each non-blank code is expected to be among the keys the
                    // repository returned.
                    if (string.IsNullOrWhiteSpace(rcInvoiceItem.ProductCode))
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Product code not set");
                    }
                    else if (!existingProductsDict[rcInvoiceItem.ProductCode])
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Invalid product code: " + rcInvoiceItem.ProductCode);
                    }

                    // A blank unit is an error; otherwise the trimmed upper-case code must map to
                    // true.
                    if (string.IsNullOrWhiteSpace(rcInvoiceItem.MeasurePantheonCode))
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Measure pantheon code not set");
                    }
                    else if (!existingMeasuresDict[rcInvoiceItem.MeasurePantheonCode.Trim().ToUpper()])
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Invalid measure pantheon code: " + rcInvoiceItem.MeasurePantheonCode.ToUpper());
                    }

                    // A blank tax group is an error; otherwise the exact code must map to true.
                    if (string.IsNullOrWhiteSpace(rcInvoiceItem.TaxGroupCode))
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Tax group code not set");
                    }
                    else if (!existingTaxGroupsDict[rcInvoiceItem.TaxGroupCode])
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Invalid tax group code: " + rcInvoiceItem.TaxGroupCode);
                    }

                    // Same price arithmetic as in the variant: with a discount, start from the
                    // original gross price and subtract the discount. For example, 12.5 × 2 with
                    // factor 0.2 gives 20 to pay and a base of 16 at 25% tax.
                    var retailPrice = rcInvoiceItem.DiscountFactor != 0 ? rcInvoiceItem.OriginalPriceWithTax : rcInvoiceItem.PriceWithTax;
                    var actualTotalAmountWithoutTax = retailPrice * rcInvoiceItem.Quantity;
                    var rebate1 = retailPrice * rcInvoiceItem.Quantity * rcInvoiceItem.DiscountFactor;
                    var actualForPay = actualTotalAmountWithoutTax - rebate1;
                    var calculatedFpByRetailPrice = actualForPay / (1 + rcInvoiceItem.TotalTaxFactor);
                   

                    // Unlike the variant, items here carry no department, and the unit code is
                    // upper-cased to match the normalised lookup.
                    var moveItem = new tHE_MoveItem_Db()
                    {
                        acKey = pantheonInvoice.acKey,
                        anNo = currentItemNumber,
                        acIdent = rcInvoiceItem.ProductCode,
                        acName = rcInvoiceItem.ProductName,
                        anQty = (decimal)rcInvoiceItem.Quantity,
                        anQtyTemp = (decimal)rcInvoiceItem.Quantity,
                        anQtyConverted = (decimal)rcInvoiceItem.Quantity,
                        //sometimes there is a bug in 3rd party software causing wrong case
                        acUM = rcInvoiceItem.MeasurePantheonCode?.ToUpper(),
                        anPrice = rcInvoiceItem.Price,
                        anExcise = rcInvoiceItem.PriceFee,
                        anRebate = rcInvoiceItem.DiscountFactor * 100,
                        anRebate1 = rcInvoiceItem.DiscountFactor * 100,
                        acVATCode = rcInvoiceItem.TaxGroupCode,
                        anVAT = rcInvoiceItem.TotalTaxFactor * 100,
                        anRTPrice = retailPrice,
                        anSalePrice = rcInvoiceItem.OriginalPriceWithTax,


                        acVATCodeTR = rcInvoiceItem.TaxGroupCode,
                        anVATIn = rcInvoiceItem.TotalTaxFactor * 100,
                        anInRTPrice = retailPrice,
                        anInSalePrice = retailPrice,

                        anRetailPrice = (decimal)rcInvoiceItem.OriginalPriceWithTax,
                        anPVForPay = (decimal)actualForPay,
                        anPVOCForPay = (decimal)actualForPay,
                        anPVDiscount = (decimal)rebate1,
                        anPVOCDiscount = (decimal)rebate1,
                        anPVVATBase = (decimal)calculatedFpByRetailPrice,

                        anRebate2 = 0,
                        anRebate3 = 0,
                        anStockPrice = 0,
                        anPriceCurrency = 0,
                        anLnkNo = 0,
                        anTransport = 0,
                        anDuty = 0,
                        anDirectCost = 0,
                        anIncTax = 0,
                        anRTPriceP = 0,
                        anWSPriceP = 0,
                        anWSPrice = 0,
                        anWSPrice2P = 0,
                        anWSPrice2 = 0,
                        anPackQty = 0,
                        anWarrenty = 0,
                        anExciseP = 0,
                        anFixPriceDiff = 0,
                        anVType = 0,
                        anDimVolume = 0,
                        anDimWeight = 0,
                        anDimWeightBrutto = 0,
                        anInWSPrice2P = 0,
                        anInWSPrice2 = 0,
                        anInWSPriceP = 0,
                        anInWSPrice = 0,
                        anInRTPriceP = 0,
                        anPurExciseE = 0,
                        anPurExciseA = 0,
                        anPurExciseT = 0,
                        anBeatShare = 0,


                        anPVExcise = 0,
                        anPVOCExcise = 0,
                        anPVOCTransport = 0,
                        anPVOCDuty = 0,
                        anPVOCIncVAT = 0,
                        anPVOCDirectCost = 0,
                        anPVOCBeatShare = 0,
                        anPVOCNonBeatShare = 0,
                        anPVOCFixPriceDiff = 0,
                        anPVOCStockValue = 0,
                        anPVOCSuppExcise = 0,
                        anPVOCSuppExciseIncSV = 0,
                        anPVOCIncVATWoExc = 0,
                        anPVOCVATBaseWoExc = 0,
                        anPVOCForPayWoExc = 0,
                        anPVOCSuppExciseIncVB = 0,
                        anPVOCSuppExciseNonIncVB = 0,
                        anPVOCBeatShareWoExc = 0,
                        anPVOCNonBeatShareWoExc = 0,
                        anUMToUM3 = 0


                    };
                    // Derived after construction: VAT = base × anVAT / 100 and value = base +
                    // discount, so base 16, rate 25 and discount 5 give VAT 4 and value 21.
                    moveItem.anPVOCVAT = moveItem.anPVVATBase * ((decimal)moveItem.anVAT / 100);
                    moveItem.anPVVAT = moveItem.anPVOCVAT;
                    moveItem.anPVValue = moveItem.anPVVATBase + moveItem.anPVDiscount;
                    moveItem.anPVOCVATBase = moveItem.anPVVATBase;
                    moveItem.anPVOCValue = moveItem.anPVValue;
                    currentItemNumber++;

                    pantheonInvoice.Items.Add(moveItem);
                }

                //payments
                pantheonInvoice.Payments = new List<tHE_MoveCash_Db>();
                foreach (var rcInvoiceCash in rcInvoice.Payments)
                {
                    // Only a non-blank payment code is checked; a blank one adds no error and is
                    // written with a blank pay method.
                    if (!string.IsNullOrWhiteSpace(rcInvoiceCash.PaymentTypeCode) && !existingPaymentMethodsDict[rcInvoiceCash.PaymentTypeCode])
                    {
                        invoicesTransformationData.TransferResponse.AddErrorMessage(rcInvoice.InvoiceId, "Invalid payment method code: " + rcInvoiceCash.PaymentTypeCode);
                    }
                    // Here user ids are left null rather than 0, unlike the payment lines built in
                    // the variant.
                    var moveCash = new tHE_MoveCash_Db()
                    {
                        acKey = pantheonInvoice.acKey,
                        anNo = currentPaymentNumber,
                        acPayMethod = rcInvoiceCash.PaymentTypeCode,
                        anAmount = (decimal)rcInvoiceCash.Amount,
                        acCurrency = defaultCurrency,
                        anAmountCurr = (decimal)rcInvoiceCash.Amount,
                        acName = null,
                        adTimeChg = DateTime.Now,
                        adTimeIns = DateTime.Now,
                        anUserChg = null,
                        anUserIns = null
                    };
                    currentPaymentNumber++;

                    pantheonInvoice.Payments.Add(moveCash);
                }


                //validating and inserting
                invoicesTransformationData.TransferResponse.AddValidationResponse(rcInvoice.InvoiceId, pantheonInvoice.Validate());
                // Any message filed under this invoice id from the checks above or from Validate
                // keeps the invoice out of all three lists.
                if (invoicesTransformationData.TransferResponse.HasErrors(rcInvoice.InvoiceId))
                {
                    rcInvoicesWithError.Add(rcInvoice);
                    continue;
                }

                // The key decides update versus insert; a stored invoice can only gain a JIR or a
                // cancellation link.
                if (existingInvoicesDict.ContainsKey(pantheonInvoice.acKey))
                {
                    var existingInvoice = existingInvoicesDict[pantheonInvoice.acKey];

                    // The update happens only when the new data has a JIR and the stored
                    // fiscalisation row lacks one; the stored row is changed and queued.
                    if (pantheonInvoice.Fiscalisation != null && existingInvoice.Fiscalisation != null && !string.IsNullOrWhiteSpace(pantheonInvoice.Fiscalisation.acJIR) && string.IsNullOrWhiteSpace(existingInvoice.Fiscalisation.acJIR))
                    {
                        //fiscalize invoice
                        var pantheonFiscalisationForUpdate = existingInvoice.Fiscalisation;
                        pantheonFiscalisationForUpdate.acJIR = pantheonInvoice.Fiscalisation.acJIR;
                        pantheonFiscalisationForUpdate.adFiscalDate = pantheonInvoice.Fiscalisation.adFiscalDate;
                        pantheonFiscalisationForUpdate.adTimeChg = DateTime.Now;
                        pantheonFiscalisationForUpdate.acKey = pantheonInvoice.acKey;
                        pantheonInvoicesToFiscalize.Add(pantheonFiscalisationForUpdate);
                    }

                    // A link is made only if the stored invoice is not already cancelled; the
                    // canceller's key comes from acKeysDict, which the batch extension fills.
                    if (rcInvoice.IsCancelled && !existingInvoice.IsCancelled)
                    {
                        //cancel invoice

                        var moveLink = new tHE_LinkMoveMove_Db
                        {
                            acKey = existingInvoice.acKey,
                            acLnkKey = acKeysDict[rcInvoice.CancelledByInvoiceId.Value],
                            acType = "MS",
                            anLnkNo = 0,
                            anNo = 0,
                            anFieldNA = 0,
                            anFieldNB = 0,
                            acTypeA = null,
                            acTypeB = null,
                            acValue = null,
                            adDate = null,
                            adTimeChg = DateTime.Now,
                            adTimeIns = DateTime.Now,
                            anUserChg = null,
                            anUserId = null,
                            anUserIns = null

                        };
                        pantheonInvoicesToCancel.Add(moveLink);
                    }
                }
                else
                {
                    pantheonInvoicesToInsert.Add(pantheonInvoice);

                    // A new invoice that is already cancelled is queued for insert and linked to
                    // its canceller with type "MS" in the same batch.
                    if (rcInvoice.IsCancelled)
                    {
                        //cancel invoice

                        var moveLink = new tHE_LinkMoveMove_Db
                        {
                            acKey = acKeysDict[rcInvoice.InvoiceId],
                            acLnkKey = acKeysDict[rcInvoice.CancelledByInvoiceId.Value],
                            acType = "MS",
                            anLnkNo = 0,
                            anNo = 0,
                            anFieldNA = 0,
                            anFieldNB = 0,
                            acTypeA = null,
                            acTypeB = null,
                            acValue = null,
                            adDate = null,
                            adTimeChg = DateTime.Now,
                            adTimeIns = DateTime.Now,
                            anUserChg = null,
                            anUserId = null,
                            anUserIns = null
                        };
                        pantheonInvoicesToCancel.Add(moveLink);
                    }

                }
            }

            // The three lists go back to the caller, which skips the database call when all of
            // them are empty.
            invoicesTransformationData.InvoicesToInsert = pantheonInvoicesToInsert;
            invoicesTransformationData.InvoicesToCancel = pantheonInvoicesToCancel;
            invoicesTransformationData.InvoicesToFiscalize = pantheonInvoicesToFiscalize;

            invoicesTransformationData.InvoicesWithError = rcInvoicesWithError;
            return invoicesTransformationData;
        }

    }
}
