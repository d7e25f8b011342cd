-- 007 Offers: the tag an offer assigns to its contacts, which the offer contacts post-action reads (0: none).
ALTER TABLE galmeliotransact_offers ADD COLUMN IF NOT EXISTS autoassigntag bigint DEFAULT 0;
-- The offer's free-goods orders, which the offer and wallet credit notes find through OrderManager.GetOrdersAsync by the offer's guid (Order.Property.SalesAgentVersionGuid).
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS salesagentversionguid varchar(50);
-- The platform's installed apps under the name the campaign rule's given SQL reads (its unique name).
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS uniqueid varchar(200) GENERATED ALWAYS AS (uniquename) STORED;
