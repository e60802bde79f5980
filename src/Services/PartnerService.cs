/*
 * Manages a user's partner records and the invite codes that link two users' records in Cloud
 * Firestore. AddPartnerInviteCode stores a new code as a document whose id is the code, holding
 * the inviting user's uid and partner record id. SendInviteLink shares the code, and the other
 * user's app passes it to ConnectPartners, which points the two records at each other and deletes
 * the code in one batch. Nickname edits and deletions of a connected partner also write to the
 * other user's record, reached through UserId and CurrentUserDocumentId. DeletePartner keeps at
 * least one record per user by adding an empty one after the last is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ZenroTix.Models;
using Plugin.CloudFirestore;
using Xamarin.Essentials;

namespace ZenroTix.Services
{
    /// <summary>
    /// A partner record (users/{uid}/partners/{id}) stands for one partner of the user. Once two
    /// users connect, each one's record points at the other's: user_id is the partner's uid and
    /// current_user_document_id the id of the partner's record of the user.
    /// </summary>
    public class PartnerService : IPartnerService
    {
        /// <summary>
        /// Letters and digits that can't be mistaken for one another when read out.
        /// </summary>
        private const string InviteCodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        /// <summary>
        /// The alphabet has 32 characters, so six of them give 32^6 = 1,073,741,824 possible codes.
        /// </summary>
        private const int InviteCodeLength = 6;

        private readonly IFirestore _firestore;

        public PartnerService()
        {
            // Every method uses this one Firestore instance from the plugin's shared Current
            // property.
            _firestore = CrossCloudFirestore.Current.Instance;
        }

        /// <summary>
        /// The invite code made for this partner record, or null when there is none.
        /// </summary>
        public async Task<string> GetSelectedPartnerInviteCode(string partnerId)
        {
            // The query filters on the partner_id field because the document id is the code
            // itself. If a record has several codes, the first document the query returns wins.
            var snapshot = await _firestore.GetCollection(InviteCode.CollectionPath)
                                .WhereEqualsTo("partner_id", partnerId)
                                .GetDocumentsAsync()
                                .ConfigureAwait(false);
            return snapshot.Documents.FirstOrDefault()?.Id;
        }

        /// <summary>
        /// Makes a new code for this partner record; the code is the document id.
        /// </summary>
        public async Task<string> AddPartnerInviteCode(string partnerId, string userId)
        {
            string code;
            IDocumentReference codeDocument;
            do
            {
                // A new code is drawn on each pass until none with that id exists, at the cost of
                // one read per pass.
                code = NewInviteCode();
                codeDocument = _firestore.GetCollection(InviteCode.CollectionPath).GetDocument(code);
            }
            while ((await codeDocument.GetDocumentAsync().ConfigureAwait(false)).Exists);

            // ConnectPartners reads these two ids back later to find the inviting user's partner
            // record.
            await codeDocument.SetDataAsync(new InviteCode { UserId = userId, PartnerId = partnerId }).ConfigureAwait(false);
            return code;
        }

        public async Task DeletePartnerInviteCode(string partnerId)
        {
            var snapshot = await _firestore.GetCollection(InviteCode.CollectionPath)
                                .WhereEqualsTo("partner_id", partnerId)
                                .GetDocumentsAsync()
                                .ConfigureAwait(false);
            // Codes are deleted one at a time rather than in a batch. An empty result deletes
            // nothing.
            foreach (var document in snapshot.Documents)
            {
                await document.Reference.DeleteDocumentAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Connects the user's selected partner record with the record the code was made for.
        /// False when no such code exists.
        /// </summary>
        public async Task<bool> ConnectPartners(string inviteCode, FirebaseUser currentUser, Partner selectedPartner, List<Partner> currentUserPartnerList)
        {
            var codeDocument = _firestore.GetCollection(InviteCode.CollectionPath).GetDocument(inviteCode);
            var invite = (await codeDocument.GetDocumentAsync().ConfigureAwait(false)).ToObject<InviteCode>();
            // When the code reads back as no invite, the method returns before any write.
            if (invite == null)
            {
                return false;
            }

            var partnerRecord = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                    .GetDocument(invite.UserId)
                                    .GetCollection(Partner.CollectionPath)
                                    .GetDocument(invite.PartnerId);
            // The partner's record is read only for its Nickname, which becomes
            // current_user_nickname on the user's record. A null record or nickname gives an empty
            // string.
            var partnersRecordOfUser = (await partnerRecord.GetDocumentAsync().ConfigureAwait(false)).ToObject<Partner>();
            var userRecord = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                 .GetDocument(currentUser.ID)
                                 .GetCollection(Partner.CollectionPath)
                                 .GetDocument(selectedPartner.ID);

            // A single timestamp is taken so that both records carry the same connected_at.
            var connectedAt = DateTime.Now;
            // The two updates and the code deletion commit together, and the code can't be entered
            // again once the commit succeeds.
            var batch = _firestore.CreateBatch();
            // For example, user A makes a code for record pA and user B enters it with selected
            // record pB. pB then gets user_id A and current_user_document_id pA, and pA gets
            // user_id B and current_user_document_id pB.
            batch.UpdateData(userRecord, "user_id", invite.UserId,
                             "current_user_document_id", invite.PartnerId,
                             "current_user_nickname", partnersRecordOfUser?.Nickname ?? string.Empty,
                             "is_connected", true,
                             "connected_at", connectedAt);
            batch.UpdateData(partnerRecord, "user_id", currentUser.ID,
                             "current_user_document_id", selectedPartner.ID,
                             "current_user_nickname", selectedPartner.Nickname ?? string.Empty,
                             "is_connected", true,
                             "connected_at", connectedAt);
            batch.DeleteDocument(codeDocument);
            await batch.CommitAsync().ConfigureAwait(false);
            return true;
        }

        public async Task SendInviteLink(string inviteCode)
        {
            // The code goes out in the body of the message through the platform share sheet.
            await Share.RequestAsync($"Let's play together! Add me as your partner with my invite code: {inviteCode}", "Invite your partner").ConfigureAwait(false);
        }

        public async Task UpdateSelectedPartnerGender(string userId, string gender, Partner selectedPartner)
        {
            // Only the gender field of the user's own record of the partner changes. The partner's
            // account is not touched.
            await PartnerRecord(userId, selectedPartner.ID).UpdateDataAsync(new FieldPath("gender"), gender).ConfigureAwait(false);
        }

        public async Task UpdateCurrentUserGender(string userId, string gender)
        {
            await _firestore.GetCollection(FirebaseUser.CollectionPath)
                            .GetDocument(userId)
                            .UpdateDataAsync(new FieldPath("gender"), gender)
                            .ConfigureAwait(false);
        }

        public async Task SetSelfUploadedPictureDefault(string userId, string partnerId, bool isDefault)
        {
            await PartnerRecord(userId, partnerId).UpdateDataAsync(new FieldPath("self_uploaded_picture_default"), isDefault).ConfigureAwait(false);
        }

        /// <summary>
        /// A connected partner's record of the user shows the new name as current_user_nickname.
        /// </summary>
        public async Task EditPartnerNicknameAsync(Partner selectedPartner, string userId, string nickname)
        {
            var batch = _firestore.CreateBatch();
            // A batch keeps the user's name for the partner and the partner's view of it from
            // changing separately.
            batch.UpdateData(PartnerRecord(userId, selectedPartner.ID), "nickname", nickname);
            if (selectedPartner.IsConnected)
            {
                // After ConnectPartners, UserId and CurrentUserDocumentId address the partner's
                // record of this user.
                batch.UpdateData(PartnerRecord(selectedPartner.UserId, selectedPartner.CurrentUserDocumentId), "current_user_nickname", nickname);
            }
            await batch.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the partner record, its invite code and the user's answers for it; a connected
        /// partner's record of the user is marked not connected. The user always keeps one record:
        /// the last one is replaced by a new empty one.
        /// </summary>
        public async Task DeletePartner(string userId, int partnerCount, Partner selectedPartner)
        {
            // The answers are queried first because the batch can only hold writes.
            var answers = await _firestore.GetCollection(Answer.CollectionPath)
                                .WhereEqualsTo("user_id", userId)
                                .WhereEqualsTo("partner_id", selectedPartner.ID)
                                .GetDocumentsAsync()
                                .ConfigureAwait(false);

            var batch = _firestore.CreateBatch();
            batch.DeleteDocument(PartnerRecord(userId, selectedPartner.ID));
            if (selectedPartner.IsConnected)
            {
                // The connected partner keeps their record of the user. Only is_connected is
                // cleared, and its user_id and document ids stay.
                batch.UpdateData(PartnerRecord(selectedPartner.UserId, selectedPartner.CurrentUserDocumentId), "is_connected", false);
            }
            foreach (var answer in answers.Documents)
            {
                batch.DeleteDocument(answer.Reference);
            }
            await batch.CommitAsync().ConfigureAwait(false);

            // The invite code is removed after the batch commits, in separate deletes.
            await DeletePartnerInviteCode(selectedPartner.ID).ConfigureAwait(false);
            // partnerCount is the caller's count from before the deletion. A count of 1 means this
            // was the last record, so a new empty one is added.
            if (partnerCount <= 1)
            {
                await AddTemporaryPartnerToCurrentUserAsync(userId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A new partner record with nobody behind it yet, as a new account gets.
        /// </summary>
        public async Task AddTemporaryPartnerToCurrentUserAsync(string userId)
        {
            // ConnectedAt is set to now even though the record is not connected.
            var partner = new Partner
            {
                UserId = string.Empty,
                Nickname = string.Empty,
                Gender = string.Empty,
                ProfilePicture = string.Empty,
                IsConnected = false,
                ConnectedAt = DateTime.Now,
                SelfUploadedPictureDefault = true
            };

            // AddDocumentAsync lets Firestore choose the new record's document id.
            await _firestore.GetCollection(FirebaseUser.CollectionPath)
                            .GetDocument(userId)
                            .GetCollection(Partner.CollectionPath)
                            .AddDocumentAsync(partner)
                            .ConfigureAwait(false);
        }

        private IDocumentReference PartnerRecord(string userId, string partnerId)
        {
            // Resolves the path users/{userId}/partners/{partnerId}.
            return _firestore.GetCollection(FirebaseUser.CollectionPath)
                             .GetDocument(userId)
                             .GetCollection(Partner.CollectionPath)
                             .GetDocument(partnerId);
        }

        private static string NewInviteCode()
        {
            var bytes = new byte[InviteCodeLength];
            // The bytes come from the cryptographic random number generator.
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            // Each byte picks one character by its remainder modulo 32. For example, byte 200
            // gives 200 % 32 = 8, which is 'J'. Since 256 is a multiple of 32, every character is
            // equally likely.
            return new string(bytes.Select(b => InviteCodeCharacters[b % InviteCodeCharacters.Length]).ToArray());
        }
    }
}
